using Autodesk.Revit.UI;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.PluginBase;

namespace ElraLor.LiveSync.Revit;

/// <summary>
/// Base of the add-in's ribbon UI: button icons follow the Revit theme, tooltips, separators, and driver
/// issues shown to the user.
/// </summary>
public abstract class RevitLiveUi : IRevitLiveUi
{
    public enum IconType
    {
        None,
        Axogram,
        Play,
        Pause,
        Stop,
        CameraStart,
        CameraStop,
        CameraDisabled,
        CopyPaste
    }

    protected readonly IRegistryProvider registryProvider;
    protected readonly LumionVersionInformation lumionVersion;
    protected readonly EndPoints endPoints;
    protected readonly RevitMainWindow revitMainWindow;
    protected readonly OptionsConfiguration optionsConfiguration;

    /// <summary>Theme the icons were loaded for.</summary>
    protected UITheme currentTheme;

    protected RevitLiveUi
    (
        UIControlledApplication revitApp,
        IRegistryProvider registryProvider,
        LumionVersionInformation lumionVersion,
        EndPoints endPoints,
        RevitMainWindow revitMainWindow,
        OptionsConfiguration optionsConfiguration
    )
    {
        this.registryProvider = registryProvider;
        this.lumionVersion = lumionVersion;
        this.endPoints = endPoints;
        this.revitMainWindow = revitMainWindow;
        this.optionsConfiguration = optionsConfiguration;
        currentTheme = UIThemeManager.CurrentTheme;
    }

    public abstract void Update(DynamicRevitUiState state);

    public abstract void OnShutdown(UIControlledApplication revitApp);

    /// <summary>Tells the user that the graphics drivers can't run the viewer, with where to get help.</summary>
    public void ShowDriverIssue(string message)
    {
        new TaskDialog("Axogram")
        {
            MainInstruction = "Graphics driver issue",
            MainContent = message,
            ExpandedContent = endPoints.Support
        }.Show();
    }

    /// <summary>Sets the icon of this type for the current theme; None removes the icon.</summary>
    protected void ButtonSetImage(RibbonButton? button, IconType iconType)
    {
        if (button == null)
        {
            return;
        }

        button.Image = iconType == IconType.None ? null : Resources.Icons.Get(iconType, currentTheme, false);
        button.LargeImage = iconType == IconType.None ? null : Resources.Icons.Get(iconType, currentTheme, true);
    }

    /// <summary>The tooltip is the title over the content; the extra text is the long description.</summary>
    protected void ButtonSetToolTip(RibbonItem? button, string title, string? content, string? contentExtra)
    {
        if (button == null)
        {
            return;
        }

        button.ToolTip = String.IsNullOrEmpty(content) ? title : title + Environment.NewLine + content;
        button.LongDescription = contentExtra ?? "";
    }

    protected void AddSeparator(RibbonPanel panel)
    {
        panel.AddSeparator();
    }
}

/// <summary>
/// Lets a possibly null ribbon item be enabled with <c>?.</c>.
/// </summary>
public static class RibbonItemExtensions
{
    public static void SetEnabled(this RibbonItem item, bool enabled)
    {
        item.Enabled = enabled;
    }
}
