// Stand-in for the Revit API (Autodesk.Revit.UI.Events): arguments of UI events.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.UI.Events;

/// <summary>Raised after another view became the active one.</summary>
public class ViewActivatedEventArgs(View currentActiveView, View? previousActiveView, Document document) : RevitAPIEventArgs
{
    public View CurrentActiveView { get; } = currentActiveView;
    public View? PreviousActiveView { get; } = previousActiveView;
    public Document Document { get; } = document;
}

/// <summary>Raised when Revit has nothing else to do.</summary>
public class IdlingEventArgs : RevitAPIEventArgs
{
}

/// <summary>Raised when the UI theme changed.</summary>
public class ThemeChangedEventArgs : RevitAPIEventArgs
{
}
