// Stand-in for the Revit API (Autodesk.Revit.DB.Transaction): committing raises DocumentChanged.
namespace Autodesk.Revit.DB;

/// <summary>Status of a transaction.</summary>
public enum TransactionStatus
{
    /// <summary>
    /// Revit's TransactionStatus also has Pending, Error and Proceed; this stub has only these four
    /// values.
    /// </summary>
    Uninitialized,
    Started,
    RolledBack,
    Committed
}

/// <summary>Groups model changes; Commit reports them through Application.DocumentChanged.</summary>
public class Transaction : IDisposable
{
    private readonly Document _document;

    public Transaction(Document document, string name)
    {
        _document = document;
        Name = name;
    }

    public string Name { get; }
    public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

    public TransactionStatus Start()
    {
        if (_document.OpenTransaction != null)
        {
            throw new InvalidOperationException("A transaction is already open in this document.");
        }
        _document.OpenTransaction = this;
        _document.BeginChanges();
        return Status = TransactionStatus.Started;
    }

    /// <summary>
    /// Commit here always returns Committed, whereas Revit runs failure processing on commit, which
    /// can leave the transaction RolledBack or Pending instead.
    /// </summary>
    public TransactionStatus Commit() => End(TransactionStatus.Committed);

    /// <summary>Ends without reporting; the stand-in keeps no undo, so values already set stay.</summary>
    public TransactionStatus RollBack() => End(TransactionStatus.RolledBack);

    private TransactionStatus End(TransactionStatus status)
    {
        if (Status != TransactionStatus.Started)
        {
            throw new InvalidOperationException("The transaction has not been started.");
        }
        _document.OpenTransaction = null;
        Status = status;
        _document.EndChanges(status == TransactionStatus.Committed);
        return status;
    }

    public void Dispose()
    {
        if (Status == TransactionStatus.Started)
        {
            RollBack();
        }
    }
}

/// <summary>Moves elements, as Revit's utility of that name.</summary>
public static class ElementTransformUtils
{
    public static void MoveElement(Document document, ElementId elementId, XYZ translation)
    {
        var element = document.GetElement(elementId) ?? throw new ArgumentException("No such element.", nameof(elementId));
        document.MarkModified(elementId);
        foreach (var mesh in element.Meshes)
        {
            mesh.Translate(translation);
        }
        if (element.Location is LocationPoint point)
        {
            point.Point += translation;
        }
    }
}
