// Stand-in for the Revit API (Autodesk.Revit.UI): add-in entry points and command interfaces.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI;

public enum Result
{
    Failed = -1,
    Succeeded = 0,
    Cancelled = 1
}

/// <summary>An add-in Revit loads at startup.</summary>
public interface IExternalApplication
{
    Result OnStartup(UIControlledApplication application);

    Result OnShutdown(UIControlledApplication application);
}

/// <summary>The class a ribbon button names; Revit creates it and calls Execute on a press.</summary>
public interface IExternalCommand
{
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
}

/// <summary>Decides whether a ribbon button can be pressed in the current context.</summary>
public interface IExternalCommandAvailability
{
    bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
}

/// <summary>What Revit hands to an external command.</summary>
public class ExternalCommandData
{
    public UIApplication Application { get; set; }
}
