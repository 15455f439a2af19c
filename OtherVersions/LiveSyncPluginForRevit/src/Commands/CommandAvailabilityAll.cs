/*
 * Reports every external command it is attached to as available, whatever the application state or
 * selected categories.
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
