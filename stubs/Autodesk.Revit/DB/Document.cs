// Stand-in for the Revit API (Autodesk.Revit.DB.Document): a model read from a JSON file, edited in transactions.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB;

/// <summary>Open project with its elements; changes are collected per transaction.</summary>
public class Document
{
    private readonly Dictionary<ElementId, Element> _elements = new();
    private long _nextId = 1000;
    private HashSet<ElementId>? _modified, _added, _deleted;

    internal Document(Application application, string pathName)
    {
        Application = application;
        PathName = pathName;
        Title = Path.GetFileNameWithoutExtension(pathName);
    }

    public Application Application { get; }
    public string Title { get; }
    public string PathName { get; }
    public View? ActiveView { get; set; }

    internal IEnumerable<Element> Elements => _elements.Values;
    internal Transaction? OpenTransaction { get; set; }

    public Element? GetElement(ElementId id) => _elements.GetValueOrDefault(id);

    /// <summary>Adds an element with a new id; inside a transaction it is reported as added.</summary>
    internal T Add<T>(T element) where T : Element
    {
        element.Document = this;
        element.Id = new ElementId(_nextId++);
        element.UniqueId = $"{Title}-{element.Id.Value:x8}";
        _elements.Add(element.Id, element);
        _added?.Add(element.Id);
        return element;
    }

    /// <summary>Removes elements; like Revit it needs an open transaction.</summary>
    public ICollection<ElementId> Delete(ElementId id)
    {
        RequireTransaction();
        if (!_elements.Remove(id))
        {
            return Array.Empty<ElementId>();
        }
        if (!_added!.Remove(id))
        {
            _deleted!.Add(id);
        }
        _modified!.Remove(id);
        return new[] { id };
    }

    internal void MarkModified(ElementId id)
    {
        if (!_elements.ContainsKey(id))
        {
            return;
        }
        RequireTransaction();
        if (!_added!.Contains(id))
        {
            _modified!.Add(id);
        }
    }

    private void RequireTransaction()
    {
        if (_modified == null)
        {
            throw new InvalidOperationException("Attempt to modify the model outside of transaction.");
        }
    }

    internal void BeginChanges()
    {
        _modified = new();
        _added = new();
        _deleted = new();
    }

    /// <summary>Ends the transaction's change set and raises DocumentChanged when anything changed.</summary>
    internal void EndChanges(bool commit)
    {
        var args = new DocumentChangedEventArgs(this, _modified!, _added!, _deleted!);
        _modified = _added = _deleted = null;
        if (commit && args.HasChanges)
        {
            Application.ControlledApplication.RaiseDocumentChanged(this, args);
        }
    }
}
