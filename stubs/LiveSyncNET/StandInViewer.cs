// Stand-in for the renderer SDK (LiveSyncNET): an in-process viewer that keeps what producers send so a run can print it.
using System.Text;

namespace LiveSyncNET;

/// <summary>
/// A running viewer: registered as an active Axogram app with its own window, it receives every document
/// producers of this process create, plus notifications and window messages.
/// </summary>
public sealed class StandInViewer : IDisposable
{
    private readonly List<string> _received = new();

    private StandInViewer()
    {
    }

    public ActAppInfo Info { get; private set; }

    internal List<SentDocument> Documents { get; } = new();

    public static StandInViewer Start()
    {
        var viewer = new StandInViewer();
        viewer.Info = ActApp.Register(viewer, new Version(1, 0));
        Router.Attach(viewer);
        Logger.Write(LoggerLevel.INFO, $"viewer started, window {viewer.Info.Hwnd}");
        return viewer;
    }

    /// <summary>Lists the documents with what they hold now, then notifications and messages.</summary>
    public string Describe()
    {
        var text = new StringBuilder();
        lock (Router.Sync)
        {
            text.AppendLine($"Viewer (window {Info.Hwnd}): {Documents.Count} document(s)");
            foreach (var document in Documents)
            {
                var sync = document.SyncEnabled switch { null => "not sent", true => "on", false => "off" };
                text.AppendLine($"  Document {document.Id} '{document.Name}' from '{document.Producer}' (port {document.Port}): "
                    + $"{(document.IsOpen ? "open" : "closed")}, init complete: {document.InitComplete}, sync enabled: {sync}");
                foreach (var kind in document.IsOpen ? new[] { "mesh", "material", "texture", "light", "environment" } : [])
                {
                    foreach (var element in document.Elements.Values.Where(e => e.Kind == kind))
                    {
                        text.AppendLine($"    {element.Label}: {element.Text}");
                    }
                }
                if (document.Cameras.Count > 0)
                {
                    text.AppendLine($"    camera ({document.Cameras.Count} received): {document.Cameras[^1]}");
                }
                foreach (var stat in document.Stats.OrderBy(s => s.Key))
                {
                    text.AppendLine($"    stat {stat.Key} = {stat.Value}");
                }
                foreach (var line in document.Log)
                {
                    text.AppendLine($"    {line}");
                }
            }
            foreach (var line in _received)
            {
                text.AppendLine($"  received {line}");
            }
        }
        return text.ToString();
    }

    /// <summary>Closes the viewer: it leaves the registered apps and asks producers to close its documents.</summary>
    public void Dispose()
    {
        ActApp.Unregister(this);
        Router.Detach(this);
    }

    internal void Receive(string what)
    {
        lock (Router.Sync)
        {
            _received.Add(what);
        }
    }
}
