/*
 * Parameterless command contract that CommandBase resolves from services and runs.
 */
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands
{
    public interface IExternalCommandHandler
    {
        Result Execute();
    }
}
