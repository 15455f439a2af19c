// Stand-in for the Revit API (Autodesk.Revit.DB.View, View3D, ViewOrientation3D, ViewType, BoundingBoxXYZ).
namespace Autodesk.Revit.DB;

/// <summary>Kinds of views the model files hold.</summary>
public enum ViewType
{
    Undefined,
    FloorPlan,
    CeilingPlan,
    Elevation,
    Section,
    ThreeD
}

/// <summary>A view of the model.</summary>
public class View : Element
{
    public ViewType ViewType { get; internal set; }

    /// <summary>Sun settings used by this view.</summary>
    public SunAndShadowSettings? SunAndShadowSettings { get; internal set; }
}

/// <summary>Camera of a 3D view: eye, up and forward direction.</summary>
public class ViewOrientation3D
{
    public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
    {
        EyePosition = eyePosition;
        UpDirection = upDirection;
        ForwardDirection = forwardDirection;
    }

    public XYZ EyePosition { get; }
    public XYZ UpDirection { get; }
    public XYZ ForwardDirection { get; }
}

/// <summary>Box given by two corners.</summary>
public class BoundingBoxXYZ
{
    public XYZ Min { get; set; } = XYZ.Zero;
    public XYZ Max { get; set; } = XYZ.Zero;
}

/// <summary>Perspective or orthographic 3D view.</summary>
public class View3D : View
{
    private ViewOrientation3D _orientation = null!;

    public bool IsPerspective { get; internal set; }

    /// <summary>
    /// Crop box in view coordinates (X right, Y up, looking along -Z): X/Y span the visible
    /// rectangle (for a perspective view at the near plane, distance -Max.Z); Z spans -far..-near.
    /// </summary>
    public BoundingBoxXYZ CropBox { get; set; } = new();

    public ViewOrientation3D GetOrientation() => _orientation;

    /// <summary>Changes the camera; like Revit it needs an open transaction.</summary>
    public void SetOrientation(ViewOrientation3D orientation)
    {
        Modify();
        _orientation = orientation;
    }

    internal void InitOrientation(ViewOrientation3D orientation) => _orientation = orientation;
}
