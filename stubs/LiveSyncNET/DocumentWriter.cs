// Stand-in for the renderer SDK (LiveSyncNET): document and element writers; Push sends the changed elements.
namespace LiveSyncNET;

/// <summary>
/// Collects element changes and sends them on Push; camera, sync flag and stats are sent at once.
/// </summary>
public sealed class DocumentWriter : IDisposable
{
    private readonly SentDocument _sent;
    private readonly Dictionary<ulong, ElementWriter> _elements = new();
    private readonly HashSet<ulong> _changed = new();
    private readonly HashSet<ulong> _removed = new();
    private StatsWriter? _stats;
    private ulong _lastElementId;

    internal DocumentWriter(SentDocument sent) => _sent = sent;

    public ulong DocumentId => _sent.Id;

    public MeshWriter CreateMeshElement() => Add(new MeshWriter(this, ++_lastElementId));
    public MaterialWriter CreateMaterialElement() => Add(new MaterialWriter(this, ++_lastElementId));
    public TextureWriter CreateTextureElement() => Add(new TextureWriter(this, ++_lastElementId));
    public LightWriter CreateLightElement() => Add(new LightWriter(this, ++_lastElementId));
    public EnvironmentWriter CreateEnvironmentElement() => Add(new EnvironmentWriter(this, ++_lastElementId));

    public StatsWriter? GetStatsElement() => _stats ??= new StatsWriter(_sent);

    public void DeleteElement(ElementWriter writer) => DeleteElement(writer.ElementId);

    public void DeleteElement(ulong elementId)
    {
        lock (_elements)
        {
            if (_elements.Remove(elementId))
            {
                _changed.Remove(elementId);
                _removed.Add(elementId);
            }
        }
    }

    /// <summary>Sends every element changed or deleted since the last push and logs them as push #n.</summary>
    public void Push()
    {
        lock (_elements)
        lock (Router.Sync)
        {
            var created = new List<string>();
            var updated = new List<string>();
            var removed = new List<string>();
            foreach (var id in _changed)
            {
                var snapshot = _elements[id].Snapshot();
                (_sent.Elements.ContainsKey(id) ? updated : created).Add(snapshot.Label);
                _sent.Elements[id] = snapshot;
            }
            foreach (var id in _removed)
            {
                if (_sent.Elements.Remove(id, out var old))
                {
                    removed.Add(old.Label);
                }
            }
            _changed.Clear();
            _removed.Clear();
            _sent.Log.Add($"push #{++_sent.Pushes}: created [{string.Join(", ", created)}], updated [{string.Join(", ", updated)}], removed [{string.Join(", ", removed)}]");
        }
    }

    public void InitComplete()
    {
        lock (Router.Sync)
        {
            _sent.InitComplete = true;
        }
    }

    public void PushCamera(CameraAsset camera)
    {
        lock (Router.Sync)
        {
            _sent.Cameras.Add(camera.Describe());
            _sent.Log.Add($"camera #{_sent.Cameras.Count} received");
        }
    }

    public void PushSyncEnabled(uint isEnabled)
    {
        lock (Router.Sync)
        {
            _sent.SyncEnabled = isEnabled != 0;
            _sent.Log.Add($"sync enabled: {isEnabled != 0}");
        }
    }

    /// <summary>True once the viewer showing this document has closed.</summary>
    public bool IsCloseRequested()
    {
        lock (Router.Sync)
        {
            return _sent.CloseRequested;
        }
    }

    public void Dispose()
    {
        lock (_elements)
        {
            _elements.Clear();
        }
    }

    internal void Changed(ElementWriter writer)
    {
        lock (_elements)
        {
            if (_elements.ContainsKey(writer.ElementId))
            {
                _changed.Add(writer.ElementId);
            }
        }
    }

    private T Add<T>(T writer) where T : ElementWriter
    {
        lock (_elements)
        {
            _elements.Add(writer.ElementId, writer);
            _changed.Add(writer.ElementId);
        }
        return writer;
    }
}

public abstract class ElementWriter(DocumentWriter document, ulong elementId) : IDisposable
{
    protected string? _name;

    public ulong ElementId { get; } = elementId;

    public void SetName(string name)
    {
        _name = name;
        document.Changed(this);
    }

    public void Dispose()
    {
    }

    internal abstract ElementSnapshot Snapshot();

    protected void Changed() => document.Changed(this);
}

public sealed class MeshWriter(DocumentWriter document, ulong elementId) : ElementWriter(document, elementId)
{
    private MeshAsset? _mesh;
    private List<ulong> _instances = new();

    public void SetInstances(List<ulong> instances)
    {
        _instances = instances.ToList();
        Changed();
    }

    public void SetMesh(MeshAsset mesh)
    {
        _mesh = mesh;
        Changed();
    }

    public void ClearAll()
    {
        _mesh = null;
        _instances.Clear();
        Changed();
    }

    internal override ElementSnapshot Snapshot() => new("mesh", $"mesh {ElementId} ({_mesh?.Material?.Name ?? "no material"})",
        (_mesh?.Describe() ?? "empty") + $", {_instances.Count} instance(s)");
}

public sealed class MaterialWriter(DocumentWriter document, ulong elementId) : ElementWriter(document, elementId)
{
    private string _text = "";
    private string _materialName = "";

    public void SetMaterial(MaterialAsset material)
    {
        _materialName = material.Name;
        _text = material.Describe();
        Changed();
    }

    internal override ElementSnapshot Snapshot() => new("material", $"material '{_materialName}'", _text);
}

public sealed class TextureWriter(DocumentWriter document, ulong elementId) : ElementWriter(document, elementId)
{
    private string _text = "";

    public void SetTexture(TextureAsset texture)
    {
        _text = texture.Describe();
        Changed();
    }

    internal override ElementSnapshot Snapshot() => new("texture", $"texture {ElementId}", _text);
}

public sealed class LightWriter(DocumentWriter document, ulong elementId) : ElementWriter(document, elementId)
{
    private LightAsset? _light;

    public void SetLight(LightAsset light)
    {
        _light = light;
        Changed();
    }

    internal override ElementSnapshot Snapshot() => new("light", $"light '{_name ?? _light?.Name}'", _light?.Describe() ?? "empty");
}

public sealed class EnvironmentWriter(DocumentWriter document, ulong elementId) : ElementWriter(document, elementId)
{
    private string _text = "";

    public void SetEnvironment(EnvironmentAsset environment)
    {
        _text = environment.Describe();
        Changed();
    }

    internal override ElementSnapshot Snapshot() => new("environment", "environment", _text);
}

/// <summary>Statistics of the document; each value is sent when it is set.</summary>
public sealed class StatsWriter
{
    private readonly SentDocument _sent;

    internal StatsWriter(SentDocument sent) => _sent = sent;

    public void SetStat(string name, string value) => Set(name, value);
    public void SetStat(string name, long value) => Set(name, value.ToString());
    public void SetStat(string name, ulong value) => Set(name, value.ToString());

    private void Set(string name, string value)
    {
        lock (Router.Sync)
        {
            _sent.Stats[name] = value;
        }
    }
}
