// Stand-in for the Revit API (Autodesk.Revit.DB.Events.DocumentChangedEventArgs): ids changed by a committed transaction.
namespace Autodesk.Revit.DB.Events;

/// <summary>What one committed transaction changed.</summary>
public class DocumentChangedEventArgs : RevitAPIEventArgs
{
    private readonly Document _document;
    private readonly ICollection<ElementId> _modified, _added, _deleted;

    internal DocumentChangedEventArgs(Document document, ICollection<ElementId> modified, ICollection<ElementId> added, ICollection<ElementId> deleted)
    {
        _document = document;
        _modified = modified;
        _added = added;
        _deleted = deleted;
    }

    internal bool HasChanges => _modified.Count + _added.Count + _deleted.Count > 0;

    public Document GetDocument() => _document;
    public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
    public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
    public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();
}
