// Stand-in for the Revit API (Autodesk.Revit.DB.Material, Color, AppearanceAssetElement).
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB;

/// <summary>RGB colour, 0-255 per channel.</summary>
public class Color
{
    public Color(byte red, byte green, byte blue)
    {
        Red = red;
        Green = green;
        Blue = blue;
    }

    public byte Red { get; }
    public byte Green { get; }
    public byte Blue { get; }
}

/// <summary>A material: shading colour, transparency and the appearance asset used for rendering.</summary>
public class Material : Element
{
    private Color _color = new(128, 128, 128);
    private int _transparency;
    private ElementId _appearanceAssetId = ElementId.InvalidElementId;

    public Color Color
    {
        get => _color;
        set
        {
            Modify();
            _color = value;
        }
    }

    /// <summary>Transparency in percent (0-100).</summary>
    public int Transparency
    {
        get => _transparency;
        set
        {
            Modify();
            _transparency = value;
        }
    }

    public ElementId AppearanceAssetId
    {
        get => _appearanceAssetId;
        set
        {
            Modify();
            _appearanceAssetId = value;
        }
    }

    public string MaterialClass { get; internal set; } = "";

    internal void Init(Color color, int transparency, ElementId appearanceAssetId)
    {
        _color = color;
        _transparency = transparency;
        _appearanceAssetId = appearanceAssetId;
    }
}

/// <summary>Element holding a rendering appearance asset.</summary>
public class AppearanceAssetElement : Element
{
    internal Asset Asset { get; set; } = null!;

    public Asset GetRenderingAsset() => Asset;

    /// <summary>Replaces the asset; like Revit it needs an open transaction.</summary>
    public void SetRenderingAsset(Asset asset)
    {
        Modify();
        Asset = asset;
    }
}
