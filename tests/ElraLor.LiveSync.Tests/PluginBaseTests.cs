using System.Collections.Immutable;
using System.Diagnostics.Tracing;
using System.Numerics;
using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Processes;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.PluginBase;
using ElraLor.LiveSync.PluginBase.Export;
using ElraLor.LiveSync.PluginBase.Export.Materials;
using ElraLor.LiveSync.PluginBase.Logging;
using ElraLor.LiveSync.PluginBase.LiveSync;
using ElraLor.LiveSync.PluginBase.Model;
using LiveSyncNET;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ElraLor.LiveSync.Tests;

/// <summary>Rules of the plug-in base, with the renderer stand-in as the receiving viewer.</summary>
[Collection("RevitHost")]
public class PluginBaseTests
{
    [Fact]
    public void ColorTemperature_IsWhiteAt6600K_AndHasNoBlueAtCandleLight()
    {
        // 6600 K should map to white within two decimals. At 1800 K the blue channel must be
        // exactly zero.
        var white = ColorTools.ConvertColorTemperatureToRgb(6600);
        var candle = ColorTools.ConvertColorTemperatureToRgb(1800);

        Assert.Equal(1, white.X, 2);
        Assert.Equal(1, white.Y, 2);
        Assert.Equal(1, white.Z, 2);
        Assert.Equal(0, candle.Z);
        // Assert.Equal with a precision argument rounds both values to that many decimals before
        // comparing.
        Assert.Equal(1, ColorTools.GetColorLuminance(white), 3);
    }

    [Fact]
    public void Edges_SharedByTwoTriangles_AreDropped()
    {
        // Indices 0,1,2 and 2,1,3 form two triangles that share edge 1–2. That leaves four outer
        // edges (0-1, 2-0, 1-3, 3-2), stored as flat index pairs, so count is 8.
        var (edges, count) = LiveSyncDocumentConnector.GetEdges([0, 1, 2, 2, 1, 3]);

        Assert.Equal(8, count);
        Assert.DoesNotContain(Enumerable.Range(0, count / 2), i => (edges[2 * i], edges[2 * i + 1]) == (1, 2));
    }

    [Fact]
    public void TextureImages_WithEqualProcessors_AreTheSameTexture()
    {
        // Builds a fresh instance on each call, so the asserts compare by value rather than by
        // reference. The processor array is compared element by element.
        TextureImageDeclaration Image() => new()
        {
            Source = new FileTextureSource { Path = "wall.png" },
            ProcessBeforeNormalMap = ArrayWithValueEquality.Create<ImageProcessor>(new ImageProcessor.TintImageProcessor { Color = Vector3.One })
        };

        Assert.Equal(Image(), Image());
        Assert.Equal(Image().GetHashCode(), Image().GetHashCode());
        // An empty processor array must make the images unequal, showing the array takes part in
        // equality.
        Assert.NotEqual(Image(), Image() with { ProcessBeforeNormalMap = ArrayWithValueEquality.Create<ImageProcessor>() });
    }

    private static LiveSyncDocumentConnector Connector(ILiveSyncProducer producer)
    {
        // Registers the app as a source add-in at version 1.0 before the connector is built with
        // it.
        var actApp = new NativeActApp();
        actApp.RegisterApp(ActAppType.ElraLorRevitAxogramAPI, ActAppVariant.Addon, ActAppRole.Source, new Version(1, 0));
        return new LiveSyncDocumentConnector(NullLogger<LiveSyncDocumentConnector>.Instance, new NativeFileProvider(), actApp)
        {
            Document = DocumentCreator.CreateDocument(producer, "Plugin base test")
        };
    }

    private static MeshGeometry Triangle(bool doubleSided = false) => new()
    {
        Points = [Vector3.Zero, Vector3.UnitX, Vector3.UnitY], Normals = [Vector3.UnitZ, Vector3.UnitZ, Vector3.UnitZ],
        UVs = [Vector2.Zero, Vector2.UnitX, Vector2.UnitY], Indices = [0, 1, 2], IsDoubleSided = doubleSided
    };

    [Fact]
    public async Task Connector_SendsChangesOnly_DropsMissingAlbedoMap_AndClosesDocument()
    {
        using var viewer = StandInViewer.Start();
        using var producer = LiveSyncProducer.Create(new Producer("Test"), new SilentLogger());
        var connector = Connector(producer);
        var materialId = new SceneMaterialId("m");
        // The albedo map points at a file that does not exist. The expected material line at the
        // end carries only albedo_color, so the map is dropped.
        var materials = ImmutableDictionary<SceneMaterialId, MaterialData>.Empty.Add(materialId, new MaterialData
        {
            Name = "Plaster",
            Appearance = new MaterialAppearance
            {
                AlbedoMap = new TextureDeclaration
                {
                    Image = new TextureImageDeclaration { Source = new FileTextureSource { Path = "/no/such/plaster.png" } },
                    Transformation = TextureTransformation.Identity
                }
            }
        });
        var geometry = Triangle();
        // Every wall shares one geometry and one material and is keyed by its x offset. Calling
        // Scene(0, 4) therefore adds a second wall beside the first.
        SceneNode Scene(params float[] wallOffsets)
        {
            var root = new SceneNode { Id = new SceneNodeId("root"), Transform = Matrix4x4.Identity };
            foreach (var x in wallOffsets)
            {
                var wall = new SceneNode { Id = new SceneNodeId(x), Transform = Matrix4x4.CreateTranslation(x, 0, 0) };
                wall.Content.Add(new MeshInstance { Geometry = geometry, MaterialId = materialId });
                root.Children.Add(wall.Id, wall);
            }
            return root;
        }
        var sun = new ExplicitSunPosition { Azimuth = 0, Altitude = Math.PI / 2 };

        await connector.PushAsync(Scene(0), materials, sun);
        // Adding the second wall is expected to show up as an update to the existing Plaster mesh,
        // not as a new mesh.
        await connector.PushAsync(Scene(0, 4), materials, sun);
        // An identical scene pushed again must produce push #3 with empty created, updated and
        // removed lists.
        await connector.PushAsync(Scene(0, 4), materials, sun);
        var sent = viewer.Describe();
        // Disposing the connector closes the document, so the viewer text read afterwards shows
        // the close and a DocumentClosed notification.
        connector.Dispose();
        var closed = viewer.Describe();

        // "\r" is removed so the match holds whatever line endings Describe uses.
        Assert.Contains("material 'Plaster': albedo_color=(1, 1, 1), type=unknown\n", sent.Replace("\r", ""));
        Assert.Contains("sun direction (0, 0, 1)", sent);
        Assert.Contains("push #2: created [], updated [mesh 3 (Plaster)], removed []", sent);
        Assert.Contains("push #3: created [], updated [], removed []", sent);
        Assert.Contains("'Plugin base test' from 'Test'", closed);
        Assert.Contains("closed, init complete: True", closed);
        Assert.Contains("received notification DocumentClosed (0)", closed);
    }

    [Fact]
    public async Task Connector_MergesPlainMirroredAndDoubleSidedMeshesWoundWithTheirNormals_AndEdgesOnlyForNewMaterials()
    {
        using var viewer = StandInViewer.Start();
        using var producer = LiveSyncProducer.Create(new Producer("Test"), new SilentLogger());
        using var connector = Connector(producer);
        var sun = new ExplicitSunPosition { Azimuth = 0, Altitude = Math.PI / 2 };
        var materials = ImmutableDictionary<SceneMaterialId, MaterialData>.Empty;
        // Scene also writes each named material into the captured materials dictionary. This works
        // because C# evaluates the Scene(...) argument before materials in each PushAsync call.
        // Materials are never removed, so the dictionary keeps growing across pushes. Node ids
        // come from the child count: 0, 1, 2.
        SceneNode Scene(params (string material, Matrix4x4 transform, bool doubleSided)[] walls)
        {
            var root = new SceneNode { Id = new SceneNodeId("root"), Transform = Matrix4x4.Identity };
            foreach (var (material, transform, doubleSided) in walls)
            {
                materials = materials.SetItem(new SceneMaterialId(material), new MaterialData { Name = material, FullName = material, Appearance = new MaterialAppearance() });
                var wall = new SceneNode { Id = new SceneNodeId(root.Children.Count), Transform = transform };
                wall.Content.Add(new MeshInstance { Geometry = Triangle(doubleSided), MaterialId = new SceneMaterialId(material) });
                root.Children.Add(wall.Id, wall);
            }
            return root;
        }
        // A negative x scale mirrors the triangle and so reverses its winding.
        var mirrored = Matrix4x4.CreateScale(-1, 1, 1);

        // Plain, mirrored and double-sided triangles of one material merge into one mesh. The
        // double-sided one counts twice, giving 3+3+6 = 12 vertices and 1+1+2 = 4 triangles.
        await connector.PushAsync(Scene(("Plaster", Matrix4x4.Identity, false), ("Plaster", mirrored, false), ("Plaster", Matrix4x4.CreateTranslation(0, 0, 1), true)), materials, sun);
        Assert.Contains("mesh 3 (Plaster): 12 vertices, 4 triangles", viewer.Describe());
        Assert.DoesNotContain("wound against their normals", viewer.Describe());

        connector.ExportEdges = true;
        // With edges enabled, only the newly added Glass material gets an edge mesh: its single
        // triangle has 3 unshared edges, giving 3 lines. Plaster was sent before and gets none; it
        // now has only the mirrored triangle.
        await connector.PushAsync(Scene(("Plaster", mirrored, false), ("Glass", Matrix4x4.Identity, false)), materials, sun);
        var sent = viewer.Describe();
        Assert.Contains("mesh 3 (Plaster): 3 vertices, 1 triangles", sent);
        Assert.Contains("(Edge material for Glass): 3 vertices, 3 lines", sent);
        Assert.DoesNotContain("Edge material for Plaster", sent);
    }

    [Fact]
    public void ReadAllBytes_OfAFileThatGrewAfterItsLengthWasRead_ReturnsAllOfIt()
    {
        // Length is read while the file holds 3 bytes. The file is then rewritten to 5 bytes, and
        // ReadAllBytes must return all 5, not stop at the earlier length.
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, [1, 2, 3]);
        var file = new NativeFileProvider().GetFileInfo(path);
        Assert.Equal(3, file.Length);

        File.WriteAllBytes(path, [1, 2, 3, 4, 5]);

        Assert.Equal([1, 2, 3, 4, 5], file.ReadAllBytes());
        File.Delete(path);
    }

    [Fact]
    public void LaunchViewer_WhenTheProcessCannotStart_ThrowsStartExceptionForTheUser()
    {
        // Every file check succeeds and every process start throws, so the launch fails at process
        // start.
        var manager = new AxogramManager(NullLogger<AxogramManager>.Instance, new AllFilesExist(), new FailingProcesses(),
            new NativeRegistryProvider(), new NativeActApp(), null!, new PluginConfiguration { CadHostName = "Test" });

        // The thrown exception must carry the failure kind, the viewer executable path, the
        // process error as InnerException, and the text shown to the user.
        var exception = Assert.Throws<AxogramStartException>(() => manager.LaunchViewer(1234, Guid.Empty));

        Assert.Equal(AxogramStartFailure.ViewerLaunchFailed, exception.Failure);
        Assert.EndsWith(Path.Combine("Axogram", "Axogram.exe"), exception.Path);
        Assert.IsType<InvalidOperationException>(exception.InnerException);
        Assert.Equal("Failed to launch Axogram Viewer. Please contact the support team.", exception.UserMessage);
    }

    [Fact]
    public void EventLogger_Started_LogsWarningsOfEventSources()
    {
        // EventLogger takes ILogger<EventLogger>, which CollectingLogger implements; the source
        // must be alive before StartLogging so it can be found and enabled.
        using var source = new WarningSource();
        var logger = new CollectingLogger();
        using var eventLogger = new EventLogger(logger);

        eventLogger.StartLogging();
        source.Warn("disk almost full");

        // Takes the same lock that Log uses, so a message arriving from another source while the
        // list is read cannot race with it. Expected format: "<level>: <source>/<event>:
        // <payload>".
        lock (logger.Messages) Assert.Contains("Warning: ElraLor-Tests-Warnings/Warn: disk almost full", logger.Messages);
    }

    [Fact]
    public void EngineMessages_AreLoggedAtTheirOwnLevel()
    {
        var logger = new CollectingLogger();
        // Starting the source installs Logger.ConsoleHandler, which the loop calls directly with
        // each level's name as the message.
        new LiveSyncLoggingSource(logger).StartLogging();

        foreach (var level in new[] { LoggerLevel.ERROR, LoggerLevel.WARNING, LoggerLevel.DEBUG, LoggerLevel.ASSERT })
        {
            Logger.ConsoleHandler!(level.ToString(), level);
        }

        // Subset, not Equal, because other messages may also be in the list. ASSERT maps to
        // Critical; the other three map to the level of the same name.
        lock (logger.Messages) Assert.Subset(new HashSet<string> { "Error: ERROR", "Warning: WARNING", "Debug: DEBUG", "Critical: ASSERT" }, logger.Messages.ToHashSet());
    }

    [EventSource(Name = "ElraLor-Tests-Warnings")]
    private sealed class WarningSource : EventSource
    {
        /// <summary>
        /// Holds the sources created on each command so that Dispose can release them.
        /// </summary>
        private readonly List<EventSource> _created = new();

        [Event(1, Level = EventLevel.Warning)]
        public void Warn(string message) => WriteEvent(1, message);

        /// <summary>Like the runtime's sources, this one creates a further source when a listener enables it.</summary>
        protected override void OnEventCommand(EventCommandEventArgs command) => _created.Add(new EventSource($"ElraLor-Tests-Created-{_created.Count}"));

        /// <summary>
        /// The created sources are disposed before the base source.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _created.ForEach(source => source.Dispose());
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Also acts as its own factory, so every category's messages go into one shared list. Each
    /// entry is "&lt;level&gt;: &lt;formatted message&gt;".
    /// </summary>
    private sealed class CollectingLogger : ILogger<EventLogger>, ILoggerFactory
    {
        public ILogger CreateLogger(string categoryName) => this;
        public void AddProvider(ILoggerProvider provider) { }
        public void Dispose() { }
        public List<string> Messages { get; } = new();
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            lock (Messages) Messages.Add($"{logLevel}: {formatter(state, exception)}");
        }
    }

    private sealed class SilentLogger : ILiveSyncLogger
    {
        public void Log(ILiveSyncLogger.LevelEnum level, string message) { }
    }

    /// <summary>
    /// Every path exists with length 1. The stream and delete members throw, so any real read or
    /// write fails the test.
    /// </summary>
    private sealed class AllFilesExist : IFileProvider, IFileInfo
    {
        public IFileInfo GetFileInfo(string subpath) => this;
        public IDirectoryContents GetDirectoryContents(string subpath) => throw new NotSupportedException();
        public bool Exists => true;
        public bool IsDirectory => false;
        public long Length => 1;
        public string? PhysicalPath => null;
        public string Name => "file";
        public DateTimeOffset LastModified => default;
        public Stream CreateReadStream() => throw new NotSupportedException();
        public Stream CreateWriteStream(FileMode mode) => throw new NotSupportedException();
        public void Delete() => throw new NotSupportedException();
    }

    /// <summary>
    /// Start throws InvalidOperationException; that exception is the InnerException checked in the
    /// launch test.
    /// </summary>
    private sealed class FailingProcesses : IProcessProvider
    {
        public void OpenUrl(string url) => throw new NotSupportedException();
        public IProcess Start(string fileName, string? arguments) => throw new InvalidOperationException("cannot start " + fileName);
    }
}
