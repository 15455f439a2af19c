// Stand-in for the Revit API (Autodesk.Revit.DB.FilteredElementCollector): filters a document's elements.
using System.Collections;

namespace Autodesk.Revit.DB;

/// <summary>Collects elements by class or category.</summary>
public class FilteredElementCollector : IEnumerable<Element>
{
    private IEnumerable<Element> _elements;

    public FilteredElementCollector(Document document)
    {
        _elements = document.Elements;
    }

    public FilteredElementCollector OfClass(Type type)
    {
        _elements = _elements.Where(type.IsInstanceOfType);
        return this;
    }

    public IEnumerator<Element> GetEnumerator() => _elements.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
