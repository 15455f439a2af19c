namespace ElraLor.LiveSync.PluginBase;

/// <summary>
/// Shows the user a problem found with the graphics drivers.
/// </summary>
public interface IDriverIssueDisplayHandler
{
    void ShowDriverIssue(string message);
}
