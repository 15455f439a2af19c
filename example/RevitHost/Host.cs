/*
 * Runs the add-in outside Revit: it builds the Revit application objects, opens a model, calls the
 * plugin's OnStartup, then replays named actions and finally calls OnShutdown. Each action is a
 * ribbon button pressed through its command class, a viewer, print, ribbon or answer command, or a
 * model action, and after each one the pending external events run and one Idling is raised, as
 * Revit does between user steps. Buttons are found on the printed ribbon by normalized name or
 * alias.
 */
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElraLor.LiveSync.PluginBase.Logging;
using ElraLor.LiveSync.Revit;
using LiveSyncNET;
using Microsoft.Extensions.DependencyInjection;
using AdWindows = Autodesk.Windows;

namespace RevitHost;

/// <summary>
/// Plays Revit's part and no more: opens the model, starts the add-in, runs raised external events, prints the
/// ribbon, presses buttons through their command classes as Revit does, and shuts the add-in down.
/// </summary>
public sealed class Host : IDisposable
{
    /// <summary>
    /// Keys and values are already normalized, e.g. "About" becomes "about" and then
    /// "aboutaxogram".
    /// </summary>
    private static readonly Dictionary<string, string> Aliases = new()
    {
        ["about"] = "aboutaxogram",
        ["stop"] = "stopaxogram",
        ["generateconstants"] = "assetpropertynames"
    };

    public Host(TextWriter output, Action<IServiceCollection>? configure = null)
    {
        Output = output;
        ControlledApplication = new ControlledApplication();
        Application = new Application(ControlledApplication);
        UiControlledApplication = new UIControlledApplication(ControlledApplication);
        UiApplication = new UIApplication(Application);
        Plugin = new AxogramPluginForRevit { ConfigureServicesOverride = configure };
        UiApplication.LoadedApplications.Add(Plugin);
        // Dialog answers and shown dialogs are static, so they are cleared for each host; dialogs
        // print to this output.
        TaskDialog.Shown.Clear();
        TaskDialog.Answers.Clear();
        TaskDialog.Output = output;
    }

    public TextWriter Output { get; }
    public ControlledApplication ControlledApplication { get; }
    public Application Application { get; }
    public UIControlledApplication UiControlledApplication { get; }
    public UIApplication UiApplication { get; }
    public AxogramPluginForRevit Plugin { get; }
    public StandInViewer? Viewer { get; private set; }
    public Result StartupResult { get; private set; } = Result.Failed;

    /// <summary>The log file the add-in writes, once started (null in a build without file logging).</summary>
    public string? LogFile { get; private set; }

    /// <summary>Runs a whole session; returns 0, or 1 after printing the error.</summary>
    public static int Run(string modelPath, IEnumerable<string> actions, TextWriter output)
    {
        // The using disposes the host on every return path, stopping any viewer and detaching the
        // dialog output.
        using var host = new Host(output);
        try
        {
            host.Start(modelPath);
            // A failed startup returns 1 without calling OnShutdown.
            if (host.StartupResult != Result.Succeeded) return 1;
            foreach (var action in actions) host.Act(action);
            return host.Shutdown() == Result.Succeeded ? 0 : 1;
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or InvalidOperationException)
        {
            output.WriteLine($"error: {ex.Message}");
            // OnShutdown runs only after a successful OnStartup.
            if (host.StartupResult == Result.Succeeded) host.Shutdown();
            return 1;
        }
    }

    public void Start(string modelPath)
    {
        // The model decides which Revit runs, so it is read before the add-in starts.
        var document = Application.OpenDocumentFile(modelPath);
        // Set before OnStartup so the add-in sees an active document.
        UiApplication.ActiveUIDocument = new UIDocument(document, UiApplication);
        Output.WriteLine($"Opened '{document.Title}' in {Application.VersionName} (build {Application.VersionBuild}), active view '{document.ActiveView?.Name}'");

        StartupResult = Plugin.OnStartup(UiControlledApplication);
        Output.WriteLine($"OnStartup: {StartupResult}");
        if (StartupResult != Result.Succeeded) return;

        // Looked up after startup, as the log file belongs to the add-in's services.
        LogFile = FindLogFile();
        // Runs the external events raised during startup.
        Output.WriteLine($"Ran {ExternalEvent.RunPending(UiApplication)} pending external event(s)");
        foreach (var app in ActApp.GetActiveApps((ref ActAppInfo info) => info.Type != ActAppType.Axogram))
        {
            Output.WriteLine($"Registered app: {app.Type} {app.Version}");
        }

        // One Idling before the ribbon is printed, so its state reflects the add-in's idle
        // handling.
        UiApplication.RaiseIdling();
        PrintRibbon();
    }

    /// <summary>One action, then the pending external events and an Idling, as Revit does between user steps.</summary>
    public void Act(string action)
    {
        Output.WriteLine($"> {action}");
        // A button of the same name takes precedence over the other actions.
        if (FindButton(action) is { } button)
        {
            Press(button);
        }
        else if (action == "viewer")
        {
            // One viewer per host; a repeated "viewer" keeps the first.
            Viewer ??= StandInViewer.Start();
            Output.WriteLine("Stand-in viewer started");
        }
        else if (action == "print")
        {
            Output.WriteLine(Viewer?.Describe() ?? "No viewer started");
        }
        else if (action == "ribbon")
        {
            PrintRibbon();
        }
        else if (action.StartsWith("answer:"))
        {
            // E.g. "answer:ok" queues TaskDialogResult.Ok; an unknown name throws
            // ArgumentException, which Run turns into exit code 1.
            TaskDialog.Answers.Enqueue(Enum.Parse<TaskDialogResult>(action["answer:".Length..], true));
        }
        else if (!ModelActions.TryRun(action, UiApplication, Output))
        {
            // Run catches this and returns 1.
            throw new ArgumentException($"Unknown action '{action}'");
        }

        ExternalEvent.RunPending(UiApplication);
        UiApplication.RaiseIdling();
    }

    /// <summary>Presses a button by name (or alias); a disabled one is not run and gives Cancelled.</summary>
    public Result Press(string buttonName) => Press(FindButton(buttonName) ?? throw new ArgumentException($"No button '{buttonName}'"));

    public void PrintRibbon()
    {
        foreach (var tab in AdWindows.ComponentManager.Ribbon.Tabs)
        {
            Output.WriteLine($"Ribbon tab '{tab.Title}'");
            foreach (var panel in UiControlledApplication.GetRibbonPanels(tab.Id))
            {
                Output.WriteLine($"  Panel '{panel.Title}'");
                foreach (var item in panel.GetItems())
                {
                    // Newlines in tooltips become " — " so each button stays on one line; other
                    // items print as a separator.
                    Output.WriteLine(item is PushButton button
                        ? $"    [{button.Name}] '{button.ItemText}' {(IsEnabled(button) ? "enabled" : "disabled")} | tooltip: {button.ToolTip.Replace(Environment.NewLine, " — ")}"
                        : "    ----");
                }
            }
        }
    }

    public Result Shutdown()
    {
        var result = Plugin.OnShutdown(UiControlledApplication);
        Output.WriteLine($"OnShutdown: {result}");
        if (LogFile != null) Output.WriteLine($"Log file: {LogFile}");
        return result;
    }

    public void Dispose()
    {
        Viewer?.Dispose();
        TaskDialog.Output = null;
    }

    private Result Press(PushButton button)
    {
        if (!IsEnabled(button))
        {
            Output.WriteLine($"Button '{button.Name}' is disabled");
            return Result.Cancelled;
        }

        // A new command instance per press, as Revit creates one; the message comes back through
        // the ref parameter.
        var command = (IExternalCommand)Activator.CreateInstance(LoadType(button.AssemblyName, button.ClassName))!;
        var message = "";
        var result = command.Execute(new ExternalCommandData { Application = UiApplication }, ref message, new ElementSet());
        Output.WriteLine($"Pressed '{button.Name}': {result}{(message.Length > 0 ? $" ({message})" : "")}");
        return result;
    }

    private bool IsEnabled(PushButton button)
    {
        // The button's Enabled flag is checked first, then its availability class if one is named.
        if (!button.Enabled) return false;
        if (button.AvailabilityClassName == null) return true;
        var availability = (IExternalCommandAvailability)Activator.CreateInstance(LoadType(button.AssemblyName, button.AvailabilityClassName))!;
        return availability.IsCommandAvailable(UiApplication, new CategorySet());
    }

    private PushButton? FindButton(string name)
    {
        var key = Normalize(name);
        // Names without an alias stay as they are.
        key = Aliases.GetValueOrDefault(key, key);
        return AdWindows.ComponentManager.Ribbon.Tabs
                        .SelectMany(t => UiControlledApplication.GetRibbonPanels(t.Id))
                        .SelectMany(p => p.GetItems())
                        .OfType<PushButton>()
                        .FirstOrDefault(b => Normalize(b.Name) == key);
    }

    /// <summary>
    /// E.g. "Start Axogram" becomes "startaxogram".
    /// </summary>
    private static string Normalize(string name) => name.Replace(" ", "").ToLowerInvariant();

    /// <summary>Like Revit, finds the class in the named assembly, loading it if needed.</summary>
    private static Type LoadType(string assemblyPath, string className)
    {
        // Dynamic assemblies are skipped because reading their Location throws; an assembly not
        // yet loaded is loaded from its path.
        var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.Location == assemblyPath)
                       ?? Assembly.LoadFrom(assemblyPath);
        // Throws when the class is missing rather than giving null.
        return assembly.GetType(className, true)!;
    }

    private string? FindLogFile()
    {
        var configuration = Plugin.ServiceProvider.GetService<LogFileConfiguration>();
        // Null when there is no configuration or its folder does not exist.
        var folder = Path.Combine(TempPath.GetRealTempPath() ?? "", "Act-3D", configuration?.Path ?? "");
        if (configuration == null || !Directory.Exists(folder)) return null;
        // Picks the newest file by last write whose name has the configured prefix and this
        // process id, e.g. prefix_x_1234.log for process 1234.
        return new DirectoryInfo(folder).GetFiles($"{configuration.FilePrefix}_*_{Environment.ProcessId}.log")
                                        .OrderBy(f => f.LastWriteTimeUtc).LastOrDefault()?.FullName;
    }
}
