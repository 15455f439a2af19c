/*
 * Availability check given to every button that AddButton creates; it reports the command
 * available regardless of document or selection.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands
{
    public class CommandAvailabilityAll : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
