// Stand-in for the Revit API (Autodesk.Revit.UI.TaskDialog): dialogs are printed, answers come from a queue.
using System.Text;

namespace Autodesk.Revit.UI;

public enum TaskDialogResult
{
    None = 0,
    Ok = 1,
    Cancel = 2,
    Retry = 4,
    Yes = 6,
    No = 7,
    Close = 8,
    CommandLink1 = 1001,
    CommandLink2 = 1002,
    CommandLink3 = 1003,
    CommandLink4 = 1004
}

public enum TaskDialogCommandLinkId
{
    CommandLink1 = 1001,
    CommandLink2 = 1002,
    CommandLink3 = 1003,
    CommandLink4 = 1004
}

/// <summary>
/// Revit's message dialog. Showing it writes its text to <see cref="Output"/> (default Console) and to
/// <see cref="Shown"/>; the user's answer is taken from <see cref="Answers"/>, Close when empty.
/// </summary>
public class TaskDialog(string title)
{
    private readonly List<(TaskDialogCommandLinkId Id, string Text)> _links = new();

    public static List<string> Shown { get; } = new();

    public static Queue<TaskDialogResult> Answers { get; } = new();

    public static TextWriter? Output { get; set; }

    public string Title { get; set; } = title;
    public string MainInstruction { get; set; } = "";
    public string MainContent { get; set; } = "";
    public string ExpandedContent { get; set; } = "";

    public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

    public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent)
    {
        _links.RemoveAll(l => l.Id == id);
        _links.Add((id, mainContent));
    }

    public TaskDialogResult Show()
    {
        var text = new StringBuilder($"TaskDialog '{Title}'");
        foreach (var line in new[] { MainInstruction, MainContent }.Where(l => l.Length > 0))
            text.Append("\n  ").Append(line.Replace("\n", "\n  "));
        foreach (var (id, link) in _links.OrderBy(l => l.Id))
            text.Append($"\n  [{(int)id - 1000}] {link}");
        if (ExpandedContent.Length > 0) text.Append("\n  (more) ").Append(ExpandedContent.Replace("\n", "\n  "));

        lock (Shown) Shown.Add(text.ToString());
        var answer = Answers.Count > 0 ? Answers.Dequeue() : TaskDialogResult.Close;
        (Output ?? Console.Out).WriteLine($"{text}\n  -> {answer}");
        return answer;
    }
}
