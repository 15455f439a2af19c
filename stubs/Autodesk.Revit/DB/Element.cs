// Stand-in for the Revit API (Autodesk.Revit.DB.Element, Category): elements read from the JSON model file.
namespace Autodesk.Revit.DB;

/// <summary>An element of a document; geometry is a list of triangle meshes.</summary>
public class Element
{
    private string _name = "";

    internal List<Mesh> Meshes { get; } = new();

    public Document Document { get; internal set; } = null!;
    public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
    public string UniqueId { get; internal set; } = "";
    public Category? Category { get; internal set; }
    public Location? Location { get; internal set; }

    public string Name
    {
        get => _name;
        set
        {
            Modify();
            _name = value;
        }
    }

    internal void InitName(string name) => _name = name;

    /// <summary>Marks the element changed in the document's open transaction.</summary>
    protected void Modify() => Document?.MarkModified(Id);

    /// <summary>Geometry of the element; null when it has none.</summary>
    public GeometryElement? get_Geometry(Options options) => Meshes.Count == 0 ? null : new GeometryElement(Meshes);

    /// <summary>Materials used by the element's geometry.</summary>
    public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) =>
        Meshes.Select(m => m.MaterialElementId).Where(id => id != ElementId.InvalidElementId).Distinct().ToList();
}

/// <summary>Built-in categories the model files use.</summary>
public enum BuiltInCategory
{
    INVALID = -1,
    OST_Walls,
    OST_Floors,
    OST_Roofs,
    OST_Doors,
    OST_Windows,
    OST_Furniture,
    OST_Casework,
    OST_Topography,
    OST_Planting,
    OST_LightingFixtures,
    OST_GenericModel
}

/// <summary>Category of an element.</summary>
public class Category
{
    public Category(BuiltInCategory builtInCategory)
    {
        BuiltInCategory = builtInCategory;
        Name = builtInCategory.ToString().Replace("OST_", "");
    }

    public string Name { get; }
    public BuiltInCategory BuiltInCategory { get; }
}

/// <summary>Where an element is placed.</summary>
public abstract class Location
{
}

/// <summary>Point placement with a rotation about Z (radians).</summary>
public class LocationPoint : Location
{
    public LocationPoint(XYZ point, double rotation)
    {
        Point = point;
        Rotation = rotation;
    }

    public XYZ Point { get; internal set; }
    public double Rotation { get; }
}
