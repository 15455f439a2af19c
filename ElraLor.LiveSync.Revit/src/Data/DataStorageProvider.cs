namespace ElraLor.LiveSync.Revit.Data;

/// <summary>
/// Registered storage of the add-in's data; see <see cref="IDataStorageProvider"/>.
/// </summary>
public class DataStorageProvider : IDataStorageProvider
{
}
