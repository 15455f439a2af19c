// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.Asset and asset properties): named appearance properties.
namespace Autodesk.Revit.DB.Visual;

/// <summary>Value kinds of asset properties.</summary>
public enum AssetPropertyType
{
    Unknown,
    Boolean,
    Integer,
    Double1,
    Double4,
    String,
    Asset
}

/// <summary>One named property; may have a connected asset (e.g. a bitmap for a texture).</summary>
public abstract class AssetProperty
{
    private readonly List<Asset> _connected = new();

    protected AssetProperty(string name, AssetPropertyType type)
    {
        Name = name;
        Type = type;
    }

    public string Name { get; }
    public AssetPropertyType Type { get; }

    public Asset? GetSingleConnectedAsset() => _connected.Count == 1 ? _connected[0] : null;

    internal void AddConnectedAsset(Asset asset) => _connected.Add(asset);
}

/// <summary>A schema-named set of properties.</summary>
public class Asset : AssetProperty
{
    private readonly List<AssetProperty> _properties = new();

    public Asset(string name) : base(name, AssetPropertyType.Asset)
    {
    }

    public int Size => _properties.Count;
    public AssetProperty this[int index] => _properties[index];

    public AssetProperty? FindByName(string name) => _properties.FirstOrDefault(p => p.Name == name);

    internal void Add(AssetProperty property) => _properties.Add(property);
}

/// <summary>Text property (e.g. a bitmap path).</summary>
public class AssetPropertyString : AssetProperty
{
    public AssetPropertyString(string name, string value) : base(name, AssetPropertyType.String) => Value = value;
    /// <summary>
    /// Revit allows setting asset property values only inside an AppearanceAssetEditScope and
    /// throws otherwise; the setters in this stub make no such check.
    /// </summary>
    public string Value { get; set; }
}

/// <summary>Number property.</summary>
public class AssetPropertyDouble : AssetProperty
{
    public AssetPropertyDouble(string name, double value) : base(name, AssetPropertyType.Double1) => Value = value;
    public double Value { get; set; }
}

/// <summary>Whole number property.</summary>
public class AssetPropertyInteger : AssetProperty
{
    public AssetPropertyInteger(string name, int value) : base(name, AssetPropertyType.Integer) => Value = value;
    public int Value { get; set; }
}

/// <summary>Flag property.</summary>
public class AssetPropertyBoolean : AssetProperty
{
    public AssetPropertyBoolean(string name, bool value) : base(name, AssetPropertyType.Boolean) => Value = value;
    public bool Value { get; set; }
}

/// <summary>RGBA colour property, channels 0-1.</summary>
public class AssetPropertyDoubleArray4d : AssetProperty
{
    private double[] _values;

    public AssetPropertyDoubleArray4d(string name, double[] values) : base(name, AssetPropertyType.Double4) => _values = values;

    public Color GetValueAsColor() => new(ToByte(_values[0]), ToByte(_values[1]), ToByte(_values[2]));

    /// <summary>
    /// Unlike Revit, which requires an open AppearanceAssetEditScope here, this stub changes the
    /// colour without any edit scope.
    /// </summary>
    public void SetValueAsColor(Color color) => _values = new[] { color.Red / 255.0, color.Green / 255.0, color.Blue / 255.0, _values[3] };

    private static byte ToByte(double v) => (byte)Math.Round(Math.Clamp(v, 0, 1) * 255);
}
