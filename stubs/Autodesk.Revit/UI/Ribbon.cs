// Stand-in for the Revit API (Autodesk.Revit.UI ribbon items): each wraps an item of the Autodesk.Windows ribbon.
using AdWindows = Autodesk.Windows;

namespace Autodesk.Revit.UI;

/// <summary>Describes a push button to create; Revit creates ClassName from AssemblyName on a press.</summary>
public class PushButtonData(string name, string text, string assemblyName, string className)
{
    public string Name { get; } = name;
    public string Text { get; set; } = text;
    public string AssemblyName { get; set; } = assemblyName;
    public string ClassName { get; set; } = className;
    public string? AvailabilityClassName { get; set; }
}

/// <summary>An item on a panel; text and enabled state live in the ribbon item it wraps.</summary>
public abstract class RibbonItem
{
    private protected RibbonItem(string name, AdWindows.RibbonItem item)
    {
        Name = name;
        Item = item;
    }

    internal AdWindows.RibbonItem Item { get; }

    public string Name { get; }

    public string ItemText { get => Item.Text; set => Item.Text = value; }

    public bool Enabled { get => Item.IsEnabled; set => Item.IsEnabled = value; }

    public string ToolTip { get; set; } = "";

    public string LongDescription { get; set; } = "";
}

/// <summary>
/// A button. Image and LargeImage are WPF image sources in Revit; here they hold the encoded image bytes.
/// </summary>
public abstract class RibbonButton : RibbonItem
{
    private protected RibbonButton(string name, AdWindows.RibbonItem item) : base(name, item) { }

    public byte[]? Image { get; set; }

    public byte[]? LargeImage { get; set; }
}

public class PushButton : RibbonButton
{
    internal PushButton(PushButtonData data, string id)
        : base(data.Name, new AdWindows.RibbonButton { Id = id, Text = data.Text })
    {
        AssemblyName = data.AssemblyName;
        ClassName = data.ClassName;
        AvailabilityClassName = data.AvailabilityClassName;
    }

    public string AssemblyName { get; }
    public string ClassName { get; }
    public string? AvailabilityClassName { get; set; }
}

/// <summary>A separator line between items.</summary>
public class RibbonSeparator : RibbonItem
{
    internal RibbonSeparator() : base("", new AdWindows.RibbonSeparator()) { }
}

/// <summary>A panel of a ribbon tab.</summary>
public class RibbonPanel
{
    private readonly List<RibbonItem> _items = new();
    private readonly string _tabName;

    internal RibbonPanel(string tabName, string name)
    {
        _tabName = tabName;
        Name = name;
        Panel = new AdWindows.RibbonPanel { Source = { Title = name } };
    }

    internal AdWindows.RibbonPanel Panel { get; }

    public string Name { get; }

    public string Title { get => Panel.Source.Title; set => Panel.Source.Title = value; }

    public RibbonItem AddItem(PushButtonData data)
    {
        if (_items.Any(i => i.Name == data.Name)) throw new ArgumentException($"Item '{data.Name}' already exists.");
        return Add(new PushButton(data, $"CustomCtrl_%{_tabName}%{Name}%{data.Name}"));
    }

    public void AddSeparator() => Add(new RibbonSeparator());

    public IList<RibbonItem> GetItems() => _items.ToList();

    private RibbonItem Add(RibbonItem item)
    {
        _items.Add(item);
        Panel.Source.Items.Add(item.Item);
        return item;
    }
}
