// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices.ControlledApplication): version and document events.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices;

/// <summary>Application object handed to add-ins at startup.</summary>
public class ControlledApplication
{
    public string VersionNumber { get; set; } = "2025";
    public string VersionName { get; set; } = "Autodesk Revit 2025";
    public string VersionBuild { get; set; } = "25.0.0.0";

    public event EventHandler<DocumentChangedEventArgs>? DocumentChanged;

    internal void RaiseDocumentChanged(Document document, DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);
}
