// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices.Application): opens JSON model files as documents.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices;

/// <summary>Session application; shares versions and DocumentChanged with its ControlledApplication.</summary>
public class Application
{
    private readonly ControlledApplication _controlled;

    public Application(ControlledApplication controlled)
    {
        _controlled = controlled;
    }

    public ControlledApplication ControlledApplication => _controlled;

    public string VersionNumber { get => _controlled.VersionNumber; set => _controlled.VersionNumber = value; }
    public string VersionName { get => _controlled.VersionName; set => _controlled.VersionName = value; }
    public string VersionBuild { get => _controlled.VersionBuild; set => _controlled.VersionBuild = value; }

    public event EventHandler<DocumentChangedEventArgs>? DocumentChanged
    {
        add => _controlled.DocumentChanged += value;
        remove => _controlled.DocumentChanged -= value;
    }

    /// <summary>Reads a JSON model file; its "revitVersion" sets the version properties.</summary>
    public Document OpenDocumentFile(string path)
    {
        return ModelFileReader.Read(this, Path.GetFullPath(path));
    }
}
