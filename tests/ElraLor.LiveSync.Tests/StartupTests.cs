/*
 * Tests of the add-in's startup, ribbon, About dialog, commands run with no open document, and the
 * mapping of live-sync states to ribbon buttons. NewHost gives each host its own log file prefix
 * and an optional hook to add or override services, such as a recording process provider. Most
 * tests start the host with the example model and shut it down at the end.
 */
using Autodesk.Revit.UI;
using ElraLor.Abstractions.Processes;
using ElraLor.LiveSync.PluginBase.Logging;
using ElraLor.LiveSync.Revit;
using Microsoft.Extensions.DependencyInjection;
using RevitHost;
using Xunit;

namespace ElraLor.LiveSync.Tests;

/// <summary>Start, ribbon, About and shutdown of the add-in, run through the example host (Release build).</summary>
[Collection("RevitHost")]
public class StartupTests
{
    /// <summary>
    /// The Guid in the prefix gives each host its own log file. configure runs after that
    /// registration; with Microsoft DI the last registration of a type is the one resolved, so it
    /// can replace earlier services.
    /// </summary>
    internal static Host NewHost(StringWriter output, Action<IServiceCollection>? configure = null) =>
        new(output, services =>
        {
            services.AddSingleton(new LogFileConfiguration { Path = "AxogramPlugin", FilePrefix = "Test" + Guid.NewGuid().ToString("N") });
            configure?.Invoke(services);
        });

    private static PushButton Button(Host host, string name) =>
        host.UiControlledApplication.GetRibbonPanels("Axogram").SelectMany(p => p.GetItems()).OfType<PushButton>().Single(b => b.Name == name);

    [Fact]
    public void StartupBuildsRibbonLateStartupRegistersAndShutdownSucceeds()
    {
        var output = new StringWriter();
        using var host = NewHost(output);

        // Ribbon button states are written to output as "[Name] 'Text' enabled | tooltip: …",
        // which the asserts below match.
        host.Start(LiveSyncTests.Model(ModelFile));

        Assert.Equal(Result.Succeeded, host.StartupResult);
        Assert.NotNull(Autodesk.Windows.ComponentManager.Ribbon.FindTab("Axogram"));
        Assert.Contains("[AboutAxogram] 'Axogram' enabled", output.ToString());
        Assert.Contains("[Start] 'Play Axogram' enabled | tooltip: Start Axogram", output.ToString());
        Assert.False(Button(host, "StopAxogram").Enabled);
        Assert.False(Button(host, "Camera Sync").Enabled);
        Assert.Equal(Result.Succeeded, host.Shutdown());
        // The log is read only after Shutdown so that the OnShutdown entry is in it.
        var log = File.ReadAllText(host.LogFile!);
        Assert.Contains("OnStartup", log);
        Assert.Contains("OnLateStartup", log);
        Assert.DoesNotContain("OnLateStartup failed", log);
        Assert.Contains("registered app ElraLorRevitAxogramAPI", log);
        Assert.Contains("OnShutdown", log);
    }

    [Fact]
    public void AboutShowsVersionsAndLinksAndOpensTheChosenLink()
    {
        var urls = new UrlRecorder();
        using var host = NewHost(new StringWriter(), s => s.AddSingleton<IProcessProvider>(urls));
        host.Start(LiveSyncTests.Model(ModelFile));

        // The answer is queued before About, so the dialog returns the second command link. The
        // recorded provider then sees exactly one opened URL, the help link with a host query.
        host.Act("answer:CommandLink2");
        host.Act("About");

        var dialog = Assert.Single(TaskDialog.Shown);
        Assert.Contains($"Add-in version: {new LumionVersionInformation().AssemblyVersion}", dialog);
        Assert.Contains($"Revit: {host.Application.VersionName} ({host.Application.VersionNumber}", dialog);
        Assert.Contains("[1] Website: https://axogram.example/", dialog);
        Assert.Contains("[3] Support: https://axogram.example/support", dialog);
        Assert.StartsWith("https://axogram.example/help?host=revit", Assert.Single(urls.Opened));
        host.Shutdown();
    }

    [Fact]
    public void CommandsNeedingADocumentAreCancelledWithoutOne()
    {
        using var host = NewHost(new StringWriter());
        host.Start(LiveSyncTests.Model(ModelFile));
        // With no active UI document, the command must return Cancelled and leave the ribbon idle.
        host.UiApplication.ActiveUIDocument = null;

        Assert.Equal(Result.Cancelled, host.Press("Start"));
        Assert.Equal("Play Axogram", Button(host, "Start").ItemText);
        host.Shutdown();
    }

    [Fact]
    public void UpdateWhilePreparingShowsThePlayButtons_AndWhenDisconnectedTheIdleOnes()
    {
        using var host = NewHost(new StringWriter());
        host.Start(LiveSyncTests.Model(ModelFile));
        // The UI service is taken from the plug-in's own container, so Update acts on the same
        // ribbon the buttons belong to.
        var ui = host.Plugin.ServiceProvider.GetRequiredService<IRevitLiveUi>();

        // Prepare already counts as playing: Start shows Pause and Stop is enabled. Disconnected
        // returns both buttons to idle.
        ui.Update(new DynamicRevitUiState { State = Revit.LiveSync.LiveSyncState.Prepare });
        Assert.Equal("Pause", LiveSyncTests.Button(host, "Start").ItemText);
        Assert.True(LiveSyncTests.Button(host, "StopAxogram").Enabled);
        ui.Update(new DynamicRevitUiState { State = Revit.LiveSync.LiveSyncState.Disconnected });
        Assert.Equal("Play Axogram", LiveSyncTests.Button(host, "Start").ItemText);
        Assert.False(LiveSyncTests.Button(host, "StopAxogram").Enabled);
        host.Shutdown();
    }

    private const string ModelFile = "house.json";

    /// <summary>
    /// Records opened URLs. Start throws, so any process launch during these tests fails.
    /// </summary>
    private sealed class UrlRecorder : IProcessProvider
    {
        public List<string> Opened { get; } = new();
        public void OpenUrl(string url) => Opened.Add(url);
        public IProcess Start(string fileName, string? arguments) => throw new NotSupportedException();
    }
}
