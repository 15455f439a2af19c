// Stand-in for the Revit API (Autodesk.Revit.DB.ElementSet, CategorySet): plain sets passed to commands.
namespace Autodesk.Revit.DB;

/// <summary>Set of elements handed to external commands.</summary>
public class ElementSet : HashSet<Element>
{
}

/// <summary>Set of categories handed to availability checks.</summary>
public class CategorySet : HashSet<Category>
{
}
