/*
 * Generic Revit command entry point that hands execution to a handler of type T taken from the
 * plugin's container. Execute finds the loaded plugin, resolves T from its ServiceProvider and
 * returns the handler's result, logging any exception and reporting Failed instead.
 */
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.Revit.Commands
{
	/// <summary>
	/// Manual transaction mode means each handler must open its own Revit transactions.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	[Journaling(JournalingMode.UsingCommandData)]
	public class CommandBase<T> : IExternalCommand where T : IExternalCommandHandler
	{
		public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			// Single throws if the plugin is not loaded or is loaded more than once; this call
			// sits outside the try, so that exception reaches Revit without being logged here.
			LiveSyncPluginForRevit plugin = commandData.Application.LoadedApplications.OfType<LiveSyncPluginForRevit>().Single();

			try
			{
				T commandHandler = plugin.ServiceProvider.GetRequiredService<T>();
				return commandHandler.Execute();
			}
			catch (System.Exception exception)
			{
                var logger = plugin.ServiceProvider.GetRequiredService<ILogger<T>>();
				logger.LogError(exception, "Command execution failed");
				return Result.Failed;
			}
		}
	}
}
