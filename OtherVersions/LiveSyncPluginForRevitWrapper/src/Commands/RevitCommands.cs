/*
 * Gives Revit its command entry points: CommandBaseWrapper runs in the wrapper's assembly and
 * builds a CommandBase of the same type from the assembly behind the wrapper's Redirection.
 * CommandBase then finds the real plugin, takes the handler T from its service container and runs
 * it. CommandAvailabilityAll supplies the availability check.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.Revit.Commands
{
    /// <summary>
    /// Reports a command as available whatever the application state or the selected categories.
    /// </summary>
    public class CommandAvailabilityAll : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }

    // Revit API requires that all command entry points implement IExternalCommand, even if we just wrap our logical commands.
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class CommandBase<T> : IExternalCommand where T : IExternalCommandHandler
    {
        /// <summary>
        /// The plugin lookup sits outside the try, so a failure there goes straight to Revit. A
        /// failure in resolving or running the handler is logged under the handler's category and
        /// returned as Failed, not thrown.
        /// </summary>
        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var application = LiveSyncPluginForRevitWrapper.FindApplication(commandData.Application.LoadedApplications);
            try
            {
                var commandHandler = application.ServiceProvider.GetRequiredService<T>();
                return commandHandler.Execute();
            }
            catch (Exception ex)
            {
                var logger = application.ServiceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<T>>();
                logger.LogError(ex, "Command execution failed");
                return Result.Failed;
            }
        }
    }

    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
    [Autodesk.Revit.Attributes.Journaling(JournalingMode.UsingCommandData)]
    public class CommandBaseWrapper<T> : IExternalCommand where T : IExternalCommandHandler
    {
        /// <summary>
        /// Single throws unless exactly one wrapper is loaded. The command is built by its full
        /// name from the assembly holding Redirection, so CommandBase and its handler run as the
        /// copy loaded in the plugin's own load context.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var application = commandData.Application.LoadedApplications.OfType<LiveSyncPluginForRevitWrapper>().Single();
            var isolatedPlugin = application.Redirection;
            var reflected = isolatedPlugin.GetType().Assembly.CreateInstance(typeof(CommandBase<T>).FullName!)!;
            return ((IExternalCommand)reflected).Execute(commandData, ref message, elements);
        }
    }
}
