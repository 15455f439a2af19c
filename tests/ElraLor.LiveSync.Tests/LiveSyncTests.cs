/*
 * Tests that drive an in-process Revit host through named actions: ribbon presses such as "Start",
 * model edits such as "move:Window=0,0,1", and view switches. Each test then checks the viewer's
 * text description and the ribbon button states. Started loads an example model and replays the
 * setup actions before the test body runs. Tests in the shared "RevitHost" collection run one
 * after another under xUnit's collection rules.
 */
using System.Runtime.CompilerServices;
using Autodesk.Revit.UI;
using RevitHost;
using Xunit;

namespace ElraLor.LiveSync.Tests;

/// <summary>Live sync and camera sync driven through the example host's buttons and model actions (Release).</summary>
[Collection("RevitHost")]
public class LiveSyncTests
{
    /// <summary>
    /// CallerFilePath is filled in at compile time, so the path is resolved from this source file's
    /// folder on the build machine. For example, tests/ElraLor.LiveSync.Tests/LiveSyncTests.cs
    /// resolves to &lt;root&gt;/example/models/house.json.
    /// </summary>
    internal static string Model(string name, [CallerFilePath] string source = "") =>
        Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source)!, "..", "..", "example", "models", name));

    private static (Host, StringWriter) Started(string model, params string[] actions)
    {
        var output = new StringWriter();
        var host = StartupTests.NewHost(output);
        host.Start(Model(model));
        foreach (var action in actions) host.Act(action);
        // Clearing the captured text here means any later reads of the writer see only what the
        // test itself triggers, not the setup actions.
        output.GetStringBuilder().Clear();
        return (host, output);
    }

    private static string Print(Host host) => host.Viewer!.Describe();

    /// <summary>
    /// Splits on '\n' and keeps the last line whose leading-trimmed text starts with the prefix.
    /// The final Trim also drops a trailing '\r'. LINQ's Last throws if no line matches, so a
    /// missing prefix fails the test.
    /// </summary>
    private static string Last(string text, string prefix) => text.Split('\n').Last(l => l.TrimStart().StartsWith(prefix)).Trim();

    [Theory]
    [InlineData("house.json", "(Brick)", "albedo_map=brick.png", "light 'Porch Light'")]
    [InlineData("pavilion.json", "(Oak)", "albedo_map=wood.png", "light 'Deck Strip'")]
    public void StartSendsMeshesMaterialsLightsAndSun(string model, string mesh, string texture, string light)
    {
        // "viewer" comes before "Start" because pressing Start without a running viewer fails (see
        // StartWithoutViewer…).
        var (host, _) = Started(model, "viewer", "Start");
        var viewer = Print(host);
        Assert.Contains(mesh, viewer);
        Assert.Contains(texture, viewer);
        Assert.Contains(light, viewer);
        Assert.Contains("sun direction", viewer);
        Assert.Contains("stat Vertices", viewer);
        host.Shutdown();
        host.Dispose();
    }

    [Fact]
    public void EditWhilePlayingPushesTheChangedPartAndPauseHoldsItUntilResume()
    {
        var (host, _) = Started("house.json", "viewer", "Start", "move:Window=0,0,1");
        // The edit made while playing yields a push whose only updated entry is the moved part's
        // mesh.
        Assert.Equal("push #2: created [], updated [mesh 9 (Glass)], removed []", Last(Print(host), "push #"));

        // A second Start press pauses sync; the button text then reads "Resume".
        host.Act("Start");
        host.Act("move:Wall East=1,0,0");
        Assert.Equal("sync enabled: False", Last(Print(host), "sync enabled:"));
        // The edit made while paused is not sent, so the last push is still #2.
        Assert.StartsWith("push #2", Last(Print(host), "push #"));
        Assert.Equal("Resume", Button(host, "Start").ItemText);

        // Resuming sends the held edit as push #3.
        host.Act("Start");
        Assert.Equal("sync enabled: True", Last(Print(host), "sync enabled:"));
        Assert.Equal("push #3: created [], updated [mesh 8 (Brick)], removed []", Last(Print(host), "push #"));
        Assert.Equal("Pause", Button(host, "Start").ItemText);
        host.Shutdown();
        host.Dispose();
    }

    [Fact]
    public void StopClosesTheDocumentAndReturnsTheRibbonToIdle()
    {
        var (host, _) = Started("pavilion.json", "viewer", "Start", "Stop");
        Assert.Contains("'pavilion' from 'Revit' (port", Print(host));
        Assert.Contains("): closed", Print(host));
        Assert.Contains("notification DocumentClosed", Print(host));
        Assert.Equal("Play Axogram", Button(host, "Start").ItemText);
        Assert.False(Button(host, "StopAxogram").Enabled);
        host.Shutdown();
        host.Dispose();
    }

    [Fact]
    public void ViewerClosingTheDocumentEndsTheSession()
    {
        var (host, _) = Started("house.json", "viewer", "Start");
        // Disposing the viewer from the test side simulates the viewer closing the document. The
        // "ribbon" action then lets the host refresh the buttons.
        host.Viewer!.Dispose();
        host.Act("ribbon");
        Assert.Equal("Play Axogram", Button(host, "Start").ItemText);
        host.Shutdown();
    }

    [Fact]
    public void StartWithoutViewerShowsTheUserMessageAndStaysIdle()
    {
        var (host, _) = Started("house.json", "Start");
        // TaskDialog.Shown is the host's record of dialog texts.
        Assert.Contains(TaskDialog.Shown, s => s.Contains("Failed to launch Axogram Viewer. Please contact the support team."));
        Assert.Equal("Play Axogram", Button(host, "Start").ItemText);
        Assert.False(Button(host, "StopAxogram").Enabled);
        host.Shutdown();
        host.Dispose();
    }

    [Fact]
    public void CameraSyncSendsTheActiveViewCameraUntilSwitchedOff()
    {
        var (host, _) = Started("house.json", "viewer", "Start", "CameraSync");
        Assert.Contains("'{3D}' Perspective", Print(host));
        Assert.True(Button(host, "Camera Sync").Enabled);

        // Switching to an orthographic view disables camera sync and puts the reason in the
        // tooltip.
        host.Act("view:Axonometric");
        Assert.Contains("'Axonometric' Orthogonal", Print(host));
        Assert.False(Button(host, "Camera Sync").Enabled);
        Assert.Contains("non-perspective", Button(host, "Camera Sync").ToolTip);

        // Back in a perspective view, a second CameraSync press turns sync off. After the orbit,
        // the last camera line must therefore be unchanged.
        host.Act("view:{3D}");
        host.Act("CameraSync");
        var cameras = Last(Print(host), "camera (");
        host.Act("orbit");
        Assert.Equal(cameras, Last(Print(host), "camera ("));
        Assert.Contains("Start camera synchronization", Button(host, "Camera Sync").ToolTip);
        host.Shutdown();
        host.Dispose();
    }

    /// <summary>
    /// Searches every panel of the named ribbon tab; Single throws if the name matches no button or
    /// more than one.
    /// </summary>
    internal static PushButton Button(Host host, string name) =>
        host.UiControlledApplication.GetRibbonPanels("Axogram").SelectMany(p => p.GetItems()).OfType<PushButton>().Single(b => b.Name == name);
}
