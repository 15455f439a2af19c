/*
 * Builds the Axogram ribbon tab and keeps its buttons in step with the live-sync state. The
 * constructor creates an about button, a combined start/pause/resume button, a stop button and a
 * camera-sync button. Each button is bound to CommandBase<THandler>, which resolves and runs the
 * handler when the button is clicked. The last state passed to Update is kept in one field, and
 * UpdateDynamicButtons renders captions, icons, tooltips and enables from it. A ThemeChanged
 * subscription, added in the constructor and removed in OnShutdown, re-renders the icons when the
 * Revit theme switches.
 */
using ElraLor.LiveSync.PluginBase;
using ElraLor.LiveSync.Revit;
using Autodesk.Revit.UI;
using System;
using System.Diagnostics;
using ComponentManager = Autodesk.Windows.ComponentManager;
using RibbonButton = Autodesk.Windows.RibbonButton;
using IconType = ElraLor.LiveSync.Revit.RevitLiveUi.IconType;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.Commands;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using Orientation = System.Windows.Controls.Orientation;

namespace ElraLor.LiveSync.Revit;

public class AxogramUi : RevitLiveUi
{
    private const String RibbonTabName = "Axogram";
    private readonly PushButton buttonStartAxogram;
    private readonly PushButton buttonStopAxogram;
    private readonly PushButton buttonCameraSync;

    /// <summary>
    /// Last state received through Update; the constructor's first render uses Default until Update
    /// is called.
    /// </summary>
    private DynamicRevitUiState state = DynamicRevitUiState.Default;

    public AxogramUi
    (
        UIControlledApplication revitApp,
        IRegistryProvider registryProvider,
        LumionVersionInformation lumionVersion,
        EndPoints endPoints,
        RevitMainWindow revitMainWindow,
        OptionsConfiguration optionsConfiguration
    ) : base (revitApp, registryProvider, lumionVersion, endPoints, revitMainWindow, optionsConfiguration)
    {
        // Captures the current theme before any button icon is set, and subscribes to later theme
        // changes.
        ApplyTheme(revitApp);

        revitApp.CreateRibbonTab(RibbonTabName);
        // The single panel takes the same name as its tab.
        var ribbonPanel = revitApp.CreateRibbonPanel(RibbonTabName, RibbonTabName);

        AddButtonAboutAxogram(ribbonPanel);
        AddSeparator(ribbonPanel);

        buttonStartAxogram = AddButtonAxogramStart(ribbonPanel); // start/pause/resume
        buttonStopAxogram = AddButtonAxogramStop(ribbonPanel);
        buttonCameraSync = AddButtonCameraSync(ribbonPanel);
        // Conditional("DEBUG") removes this call entirely from builds without the DEBUG symbol.
        AddDebugPanel(revitApp);

        // Start and camera buttons are created without icon or tooltip, so this first render
        // supplies them.
        UpdateDynamicButtons();

        // Runs after every panel, including the debug one, exists; it edits the underlying ribbon
        // items to hide captions and lay buttons out horizontally.
        foreach (Autodesk.Windows.RibbonPanel panel in ComponentManager.Ribbon.FindTab(RibbonTabName).Panels)
        {
            foreach (var item in panel.Source.Items)
            {
                item.ShowText = false;
                if (item is RibbonButton button)
                    button.Orientation = Orientation.Horizontal;
            }
        }
    }

    /// <summary>
    /// Buttons name the closed generic CommandBase type rather than the handler itself, so Revit
    /// instantiates CommandBase&lt;THandler&gt;, which then resolves THandler.
    /// </summary>
    private Type GetCommandClass<THandler>() where THandler: IExternalCommandHandler
    {
        return typeof(CommandBase<THandler>);
    }

    /// <summary>
    /// Creates a push button whose command is CommandBase&lt;THandler&gt; and whose availability
    /// class always reports true. A tooltip is applied only when a title is given, so buttons
    /// created without one rely on later updates for their tooltip.
    /// </summary>
    private PushButton AddButton<THandler>
    (
        RibbonPanel panel,
        String name,
        String text,
        IconType iconType = IconType.None,
        String? tooltipTitle = null,
        String? tooltipContent = null,
        String? tooltipContentExtra = null
    ) where THandler: IExternalCommandHandler
    {
        var commandClass = GetCommandClass<THandler>();

        var pushButtonData = new PushButtonData
        (
            name: name,
            text: text,
            assemblyName: commandClass.Assembly.Location,
            className: commandClass.FullName
        )
        {
            AvailabilityClassName = typeof(CommandAvailabilityAll).FullName
        };

        var button = (PushButton) panel.AddItem(pushButtonData);
        ButtonSetImage(button, iconType);
        if (!String.IsNullOrEmpty(tooltipTitle))
        {
            ButtonSetToolTip(button, tooltipTitle, tooltipContent, tooltipContentExtra);
        }

        return button;
    }

    /// <summary>
    /// Removes the ThemeChanged handler added in ApplyTheme.
    /// </summary>
    public override void OnShutdown(UIControlledApplication revitApp)
    {
        revitApp.ThemeChanged -= CheckTheme;
    }

    /// <summary>
    /// Stores the new state first, because every render step reads the field rather than a
    /// parameter.
    /// </summary>
    public override void Update(DynamicRevitUiState state)
    {
        this.state = state;
        UpdateDynamicButtons();
    }

    /// <summary>
    /// The stop icon is not part of the dynamic render, so a theme change has to re-apply it here.
    /// </summary>
    private void UpdateStaticButtons()
    {
        ButtonSetImage(buttonStopAxogram, IconType.Stop);
    }

    private void UpdateCameraButton()
    {
        if (buttonCameraSync == null)
        {
            return;
        }

        // Enabled only during Prepare or Play and while camera sync is available; for example,
        // Pause with availability true still disables it.
        buttonCameraSync.SetEnabled((state.State == LiveSync.LiveSyncState.Prepare || state.State == LiveSync.LiveSyncState.Play) && state.CameraSyncAvailable);

        if (state.CameraSyncAvailable)
        {
            // Checks Enabled as set just above, so a disabled button shows the start icon even
            // while CameraSyncEnabled is true.
            if (state.CameraSyncEnabled && buttonCameraSync.Enabled)
            {
                ButtonSetImage(buttonCameraSync, IconType.CameraStop);
                ButtonSetToolTip(buttonCameraSync, "Stop camera synchronization", Properties.Resources.TTContentCameraStopAxogram,
                                 Properties.Resources.TTContentCameraStopEx);
            }
            else
            {
                ButtonSetImage(buttonCameraSync, IconType.CameraStart);
                ButtonSetToolTip(buttonCameraSync, "Start camera synchronization", Properties.Resources.TTContentCameraStartAxogram,
                                 Properties.Resources.TTContentCameraStartEx);
            }
        }
        else
        {
            ButtonSetImage(buttonCameraSync, IconType.CameraDisabled);
            // The non-perspective explanation is shown only during an active session; when idle,
            // the usual start tooltip is kept.
            if (state.State == LiveSync.LiveSyncState.Prepare || state.State == LiveSync.LiveSyncState.Play)
            {
                ButtonSetToolTip(buttonCameraSync, "Camera cannot be synchronized in a non-perspective view", Properties.Resources.TTContentCameraIddle,
                                 Properties.Resources.TTContentCameraIddleEx);
            }
            else
            {
                ButtonSetToolTip(buttonCameraSync, "Start camera synchronization", Properties.Resources.TTContentCameraStartAxogram,
                                 Properties.Resources.TTContentCameraStartEx);
            }
        }
    }

    private void UpdateDynamicButtons()
    {
        // The camera button is updated before the switch, whose Play and Pause states override
        // its enable.
        UpdateCameraButton();

        switch (state.State)
        {
            // A session being prepared already shows the Play buttons, as the camera button does.
            case LiveSync.LiveSyncState.Prepare:
            case LiveSync.LiveSyncState.Play:
                SetButtonStatePlayAxogram();
                break;
            case LiveSync.LiveSyncState.Pause:
                SetButtonStatePauseAxogram();
                break;
            // None, Disconnected (the session is ended) and any unlisted state reset the ribbon
            // to idle.
            case LiveSync.LiveSyncState.None:
            case LiveSync.LiveSyncState.Disconnected:
            default:
                SetButtonStateStop();
                break;
        }
    }

    /// <summary>
    /// Uses the same availability rule as UpdateCameraButton for Prepare and Play, overriding
    /// nothing in practice; the start button now acts as Pause.
    /// </summary>
    private void SetButtonStatePlayAxogram()
    {
        buttonStopAxogram?.SetEnabled(true);
        buttonCameraSync?.SetEnabled(state.CameraSyncAvailable);
        if (buttonStartAxogram is not null) buttonStartAxogram.ItemText = "Pause";
        ButtonSetImage(buttonStartAxogram, IconType.Pause);
        ButtonSetToolTip(buttonStartAxogram, "Pause Axogram", Properties.Resources.TTContentPauseAxogram, Properties.Resources.TTContentPauseEx);
    }

    /// <summary>
    /// Paused sessions disable camera sync and turn the start button into Resume with the Play
    /// icon.
    /// </summary>
    private void SetButtonStatePauseAxogram()
    {
        buttonStopAxogram?.SetEnabled(true);
        buttonCameraSync?.SetEnabled(false);
        if (buttonStartAxogram is not null) buttonStartAxogram.ItemText = "Resume";
        ButtonSetImage(buttonStartAxogram, IconType.Play);
        ButtonSetToolTip(buttonStartAxogram, "Resume Axogram", Properties.Resources.TTContentResumeAxogram, Properties.Resources.TTContentResumeEx);
    }

    /// <summary>
    /// Idle state: only the start button is usable, captioned for starting a new session.
    /// </summary>
    private void SetButtonStateStop()
    {
        buttonStopAxogram?.SetEnabled(false);
        buttonStartAxogram?.SetEnabled(true);
        buttonCameraSync?.SetEnabled(false);
        if (buttonStartAxogram is not null) buttonStartAxogram.ItemText = "Play Axogram";
        ButtonSetImage(buttonStartAxogram, IconType.Play);
        ButtonSetToolTip(buttonStartAxogram, "Start Axogram", Properties.Resources.TTContentStartAxogram, Properties.Resources.TTContentStartEx);
    }

    [Conditional("DEBUG")]
    private void AddDebugPanel(UIControlledApplication revitApp)
    {
        var debugPanel = revitApp.CreateRibbonPanel(RibbonTabName, "Debug");
        AddButton<CommandGenerateAssetPropertyNameConstants>(debugPanel, "AssetPropertyNames", "Generate AssetPropertyNameConstants.cs", IconType.CopyPaste);
    }

    private void AddButtonAboutAxogram(RibbonPanel panel)
    {
        // The tooltip title carries the assembly build version held by the base class.
        AddButton<CommandAboutAxogram>(panel, "AboutAxogram", RibbonTabName, IconType.Axogram,
                                       $"About Axogram for Autodesk® Revit® v{lumionVersion.AssemblyBuildVersion}",
                                       Properties.Resources.TTContentAboutAxogram,
                                       Properties.Resources.TTContentAboutAxogramEx);
    }

    private PushButton AddButtonAxogramStart(RibbonPanel panel)
    {
        // No icon or tooltip here; UpdateDynamicButtons sets both according to the state.
        return AddButton<CommandStartAxogram>(panel, "Start", "Start");
    }

    private PushButton AddButtonAxogramStop(RibbonPanel panel)
    {
        return AddButton<CommandStop>(panel, "StopAxogram", "Stop", IconType.Stop, "Stop Axogram", Properties.Resources.TTContentStopAxogram,
                                      Properties.Resources.TTContentStopEx);
    }

    private PushButton AddButtonCameraSync(RibbonPanel panel)
    {
        // Icon, tooltip and enable all come from UpdateCameraButton.
        return AddButton<CommandCameraSync>(panel, "Camera Sync", "Camera Sync");
    }

    private void ApplyTheme(UIControlledApplication revitApp)
    {
        currentTheme = UIThemeManager.CurrentTheme;
        revitApp.ThemeChanged += CheckTheme;
    }

    private void CheckTheme(Object? sender, RevitAPIEventArgs args)
    {
        var theme = UIThemeManager.CurrentTheme;
        // Re-renders only when the theme actually differs from the one last recorded, then updates
        // both the dynamic buttons and the stop icon.
        if (theme != currentTheme)
        {
            currentTheme = theme;
            UpdateDynamicButtons();
            UpdateStaticButtons();
        }
    }
}
