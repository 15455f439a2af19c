namespace ElraLor.LiveSync.Revit.Data;

/// <summary>
/// Storage of the add-in's own data. Nothing in this version reads or writes it, so it has no members yet.
/// </summary>
public interface IDataStorageProvider
{
}
