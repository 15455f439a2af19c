// Stand-in for the Revit API (Autodesk.Revit.DB.FamilyInstance): a placed family, e.g. a light fixture.
using Autodesk.Revit.DB.Lighting;

namespace Autodesk.Revit.DB;

/// <summary>Placed family instance; its Location is a LocationPoint.</summary>
public class FamilyInstance : Element
{
    internal LightType? LightType { get; set; }
}
