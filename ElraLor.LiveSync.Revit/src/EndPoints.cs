namespace ElraLor.LiveSync.Revit;

/// <summary>
/// Web addresses the add-in links to.
/// </summary>
public class EndPoints
{
    public required string Website { get; init; }

    public required string Help { get; init; }

    public required string Support { get; init; }
}
