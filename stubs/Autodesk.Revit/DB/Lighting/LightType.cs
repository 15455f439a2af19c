// Stand-in for the Revit API (Autodesk.Revit.DB.Lighting.LightType and FamilyInstance): photometric data of a light fixture.
namespace Autodesk.Revit.DB.Lighting;

/// <summary>How a light spreads its output.</summary>
public enum LightDistributionStyle
{
    Spherical,
    Hemispherical,
    Spot,
    PhotometricWeb
}

/// <summary>Shape of the light emitter.</summary>
public enum LightShapeStyle
{
    Point,
    Line,
    Rectangle,
    Circle
}

/// <summary>Photometric settings of a light fixture type.</summary>
public class LightType
{
    /// <summary>Initial intensity in candela.</summary>
    public double Intensity { get; set; }
    public Color InitialColor { get; set; } = new(255, 255, 255);
    public LightDistributionStyle Distribution { get; set; }
    public LightShapeStyle Shape { get; set; }
    /// <summary>Emitter length / radius / width in feet, as the shape needs.</summary>
    public double EmitLength { get; set; }
    public double EmitWidth { get; set; }
    /// <summary>Spot cone angles in radians.</summary>
    public double SpotBeamAngle { get; set; }
    public double SpotFieldAngle { get; set; }
    /// <summary>IES file path of a photometric web distribution.</summary>
    public string PhotometricWebFile { get; set; } = "";

    /// <summary>Light type of a lighting fixture instance; null for other elements.</summary>
    public static LightType? GetLightTypeFromInstance(Document document, ElementId instanceId) =>
        (document.GetElement(instanceId) as FamilyInstance)?.LightType;
}
