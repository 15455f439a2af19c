// Stand-in for Revit's ribbon library (Autodesk.Windows): the ribbon the Revit UI API builds its tabs in.
using System.Windows.Controls;

namespace Autodesk.Windows;

/// <summary>Access to the application's ribbon.</summary>
public static class ComponentManager
{
    public static RibbonControl Ribbon { get; internal set; } = new();
}

public class RibbonControl
{
    public List<RibbonTab> Tabs { get; } = new();

    /// <summary>The tab with this id, or null.</summary>
    public RibbonTab? FindTab(string id) => Tabs.FirstOrDefault(t => t.Id == id);
}

public class RibbonTab
{
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public List<RibbonPanel> Panels { get; } = new();
}

public class RibbonPanel
{
    public RibbonPanelSource Source { get; set; } = new();
}

public class RibbonPanelSource
{
    public string Title { get; set; } = "";
    public List<RibbonItem> Items { get; } = new();
}

public class RibbonItem
{
    public string Id { get; set; } = "";
    public string Text { get; set; } = "";
    public bool ShowText { get; set; } = true;
    public bool IsEnabled { get; set; } = true;
    public object? ToolTip { get; set; }
}

public class RibbonButton : RibbonItem
{
    public Orientation Orientation { get; set; } = Orientation.Vertical;
}

public class RibbonSeparator : RibbonItem
{
}
