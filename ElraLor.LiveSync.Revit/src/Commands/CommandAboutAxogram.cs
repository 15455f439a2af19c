/*
 * Handles the about button by showing the dialog instance supplied through the constructor, and
 * always reports success.
 */
using ElraLor.LiveSync.Revit.Dialogs;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands;

public class CommandAboutAxogram : IExternalCommandHandler
{
    private DialogAboutAxogram dialogAboutAxogram;

    public CommandAboutAxogram(DialogAboutAxogram dialog)
    {
        this.dialogAboutAxogram = dialog;
    }

    public Result Execute()
    {
        dialogAboutAxogram.InitializeAndShow();
        return Result.Succeeded;
    }
}
