// Stand-in for the Revit API (Autodesk.Revit.DB.Events.RevitAPIEventArgs): base of Revit event arguments.
namespace Autodesk.Revit.DB.Events;

/// <summary>Base of all Revit API event arguments.</summary>
public class RevitAPIEventArgs : EventArgs
{
}
