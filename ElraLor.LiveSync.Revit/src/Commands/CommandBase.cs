/*
 * Generic Revit external command that each ribbon button names. When a button is clicked, Revit
 * creates it by type and it runs the handler T. The handler is resolved from the loaded plugin's
 * service provider, and any exception is logged and turned into Failed.
 */
using Microsoft.Extensions.DependencyInjection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.Revit.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class CommandBase<T> : IExternalCommand where T: IExternalCommandHandler
    {
        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Single throws unless exactly one such plugin is loaded; it sits outside the try, so
            // that failure is not logged here.
            var plugin = commandData.Application.LoadedApplications.OfType<AxogramPluginForRevit>().Single();
            try
            {
                var commandHandler = plugin.ServiceProvider.GetRequiredService<T>();

                return commandHandler.Execute();
            }
            catch (Exception ex)
            {
                // The logger is typed on the handler, so the log category identifies which command
                // failed.
                plugin.ServiceProvider.GetRequiredService<ILogger<T>>()
                          .LogError(ex, "Command execution failed");

                return Result.Failed;
            }
        }
    }
}
