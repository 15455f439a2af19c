namespace ElraLor.LiveSync.PluginBase;

public interface IDriverUtility
{
    /// <summary>
    /// Checks that the graphics drivers can run the viewer; a problem is shown to the user.
    /// </summary>
    /// <returns>True if graphics drivers are acceptable; otherwise false.</returns>
    bool ValidateGraphicsDrivers();
}
