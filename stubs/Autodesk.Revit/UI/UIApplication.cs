// Stand-in for the Revit API (Autodesk.Revit.UI): the session's UI applications, documents and theme.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using AdWindows = Autodesk.Windows;

namespace Autodesk.Revit.UI;

public enum UITheme
{
    Light,
    Dark
}

public static class UIThemeManager
{
    public static UITheme CurrentTheme { get; set; } = UITheme.Light;
}

/// <summary>What an add-in gets at startup: the application and the ribbon to add its tab to.</summary>
public class UIControlledApplication
{
    private readonly Dictionary<string, List<RibbonPanel>> _panels = new();

    /// <summary>A new session starts with an empty ribbon.</summary>
    public UIControlledApplication(ControlledApplication app)
    {
        ControlledApplication = app;
        AdWindows.ComponentManager.Ribbon = new AdWindows.RibbonControl();
    }

    public ControlledApplication ControlledApplication { get; }

    /// <summary>No window exists here.</summary>
    public IntPtr MainWindowHandle => IntPtr.Zero;

    public event EventHandler<ThemeChangedEventArgs>? ThemeChanged;

    public void CreateRibbonTab(string tabName)
    {
        if (_panels.ContainsKey(tabName)) throw new ArgumentException($"Tab '{tabName}' already exists.");
        _panels[tabName] = new List<RibbonPanel>();
        AdWindows.ComponentManager.Ribbon.Tabs.Add(new AdWindows.RibbonTab { Id = tabName, Title = tabName });
    }

    public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
    {
        if (!_panels.TryGetValue(tabName, out var panels)) throw new ArgumentException($"Tab '{tabName}' does not exist.");
        var panel = new RibbonPanel(tabName, panelName);
        panels.Add(panel);
        AdWindows.ComponentManager.Ribbon.FindTab(tabName)!.Panels.Add(panel.Panel);
        return panel;
    }

    public List<RibbonPanel> GetRibbonPanels(string tabName) => _panels.TryGetValue(tabName, out var panels) ? panels.ToList() : new();

    /// <summary>Sets the theme and tells the subscribers, as a change in Revit's options does.</summary>
    public void ChangeTheme(UITheme theme)
    {
        UIThemeManager.CurrentTheme = theme;
        ThemeChanged?.Invoke(this, new ThemeChangedEventArgs());
    }
}

/// <summary>The running session as seen from the API context.</summary>
public class UIApplication(Application application)
{
    public Application Application { get; } = application;

    /// <summary>The document in the active window, null if none is open.</summary>
    public UIDocument? ActiveUIDocument { get; set; }

    public List<IExternalApplication> LoadedApplications { get; } = new();

    public IntPtr MainWindowHandle => IntPtr.Zero;

    public event EventHandler<ViewActivatedEventArgs>? ViewActivated;

    public event EventHandler<IdlingEventArgs>? Idling;

    public void RaiseIdling() => Idling?.Invoke(this, new IdlingEventArgs());

    internal void RaiseViewActivated(ViewActivatedEventArgs args) => ViewActivated?.Invoke(this, args);
}

/// <summary>An open document in the UI.</summary>
public class UIDocument(Document document, UIApplication application)
{
    public Document Document { get; } = document;

    public UIApplication Application { get; } = application;

    /// <summary>Setting it activates the view and raises UIApplication.ViewActivated.</summary>
    public View ActiveView
    {
        get => Document.ActiveView;
        set
        {
            var previous = Document.ActiveView;
            Document.ActiveView = value;
            Application.RaiseViewActivated(new ViewActivatedEventArgs(value, previous, Document));
        }
    }
}
