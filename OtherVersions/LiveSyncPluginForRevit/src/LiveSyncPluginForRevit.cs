/*
 * Bootstraps the plugin inside Revit: OnStartup builds a dependency injection container, starts
 * logging, creates the API dispatcher and UI up front, and raises an external event whose handler
 * later supplies the UIApplication and runs OnLateStartup. OnLateStartup registers the app with
 * IActApp and starts the LiveSync manager. OnShutdown stops the UI and the manager before
 * disposing the container. Other parts reach services through the public ServiceProvider; for
 * example, command classes resolve their handlers there. Which logging is registered depends on
 * the build symbols, through conditional methods.
 */
using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Processes;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.Data;
using ElraLor.LiveSync.Revit.Export;
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.LiveSync;
using ElraLor.LiveSync.Revit.Logging;
using ElraLor.LiveSync.Revit.Threading;
using LiveSyncNET;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.InteropServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit
{
	public class LiveSyncPluginForRevit : IExternalApplication
	{
		/// <summary>
		/// Adapter that lets a plain callback run as a Revit external event; Revit calls Execute
		/// with the UIApplication when it processes the raised event, not during Raise.
		/// </summary>
		class LateStartEvent : IExternalEventHandler
		{
			readonly Action<UIApplication> callback;
			public LateStartEvent(Action<UIApplication> method)
			{
				callback = method;
			}
			public void Execute(UIApplication app)
			{
				callback(app);
			}
			public string GetName()
			{
				return "Start Lumion Plugin";
			}
		}

		/// <summary>
		/// Concrete container kept so OnShutdown can dispose it; exposed read-only as
		/// IServiceProvider.
		/// </summary>
		private ServiceProvider serviceProvider;
		private ILogger logger;

		public IServiceProvider ServiceProvider => serviceProvider;

		// Used for tests only, never access outside of this class in production code
		internal Action<Microsoft.Extensions.DependencyInjection.IServiceCollection> ConfigureServicesOverride { get; set; }

		/// <summary>
		/// Bootstrap
		/// </summary>
		public Result OnStartup(UIControlledApplication application)
		{
			try
			{
				// Captured by the callback below and read by the UIApplication factory; it stays
				// null until the external event runs.
				UIApplication uiApplication = null;
				GCHandle handle = default;
				// The GCHandle keeps the external event object reachable until its handler runs;
				// the lambda reads the captured handle variable only when it executes, so it frees
				// the handle assigned two statements later, not this default.
				var externalEvent = ExternalEvent.Create(new LateStartEvent(app =>
				{
					handle.Free();
					uiApplication = app;
					OnLateStartup();
				}));
				handle = GCHandle.Alloc(externalEvent);
				// Raise only queues the event; the callback, and with it OnLateStartup, runs later
				// when Revit processes it.
				externalEvent.Raise();
				var services = new ServiceCollection();
				// Revit objects known at startup are registered as instances so factories such as
				// RevitVersionInformation.Create can resolve them.
				services.AddSingleton(application);
				services.AddSingleton(application.ControlledApplication);
				// Resolving UIApplication, or Application through the next factory, throws
				// InvalidOperationException until the late-start callback has set uiApplication.
				services.AddSingleton(provider => uiApplication ?? throw new InvalidOperationException("can't access UIApplication yet"));
				services.AddSingleton(provider => provider.GetRequiredService<UIApplication>().Application);

				ConfigureServices(services);

				// Used for tests only
				ConfigureServicesOverride?.Invoke(services);

				// Built after the test override so its registrations come last; a single-service
				// resolve uses the last registration of a type.
				this.serviceProvider = services.BuildServiceProvider();
			}
			catch (Exception exception)
			{
				// No logger exists yet, so failures here go to the console.
				Console.WriteLine($"Exception configuring services: {exception}");
				return Result.Failed;
			}

			try
			{
                // Stored in the field that OnLateStartup and OnShutdown log through.
                logger = serviceProvider.GetRequiredService<ILogger<LiveSyncPluginForRevit>>();
				logger.LogInformation("OnStartup");
			}
			catch (Exception exception)
			{
				Console.WriteLine(exception);
				return Result.Failed;
			}

			try
			{
				// Do not use serviceProvider.GetRequiredService to get EventLogger
                serviceProvider.GetRequiredService<ExceptionLogger>().StartLoggingExceptions();

                // EventLogger is registered only by ConfigureLoggingDebug, so in builds without
                // DEBUG GetService returns null and the null-conditional skips StartLogging.
                serviceProvider.GetService<EventLogger>()?.StartLogging();
				serviceProvider.GetRequiredService<LiveSyncLoggingSource>().StartLogging();

				// Resolve API Dispatcher to register for all executions
				serviceProvider.GetRequiredService<IApiDispatcher>();

				// Initiate native UI Manager
				serviceProvider.GetRequiredService<IRevitLiveUi>();

				return Result.Succeeded;
			}
            catch (Exception exception)
            {
                logger.LogCritical(exception, "OnStartup failed");
                return Result.Failed;
            }
		}

		public void OnLateStartup()
		{
			try
			{
				logger.LogInformation("OnLateStartup");

				UIControlledApplication app = ServiceProvider.GetRequiredService<UIControlledApplication>();
				LumionVersionInformation lumionVersionInformation = ServiceProvider.GetRequiredService<LumionVersionInformation>();
				// Registers the process with IActApp as a collaborative external Lumion plugin;
				// Version.Parse throws on a malformed AssemblyVersion string, which lands in the
				// catch below.
				ServiceProvider.GetRequiredService<IActApp>().RegisterApp(ActAppType.ACTAT_LUMION, ActAppVariant.ACTAV_LUMION_EXTERNAL_PLUGIN, ActAppRole.ACTAR_COLLABORATIVE, Version.Parse(lumionVersionInformation.AssemblyVersion));
				// By now the callback has set uiApplication, so services built on UIApplication
				// can be resolved from here on.
				ServiceProvider.GetRequiredService<LiveSyncManager>().OnStartup(app);
            }
            catch (Exception exception)
            {
                // Errors are only logged; OnLateStartup returns nothing to Revit, so a failure
                // here leaves the startup result already returned by OnStartup unchanged.
                logger.LogCritical(exception, "OnLateStartup failed");
            }
		}
		
		public Result OnShutdown(UIControlledApplication application)
		{
			try
			{
				logger.LogInformation("OnShutdown");

				// The UI is shut down before the LiveSync manager, and the container is disposed
				// last so both services can still be resolved; disposing it disposes the
				// disposable singletons it created.
				ServiceProvider.GetRequiredService<IRevitLiveUi>().OnShutdown(application);
				ServiceProvider.GetRequiredService<LiveSyncManager>().OnShutdown(application);
				serviceProvider.Dispose();
				return Result.Succeeded;
			}
			catch (Exception exception)
			{
				logger.LogCritical(exception, "OnShutdown failed");
				return Result.Failed;
			}
		}

		private void ConfigureServices(Microsoft.Extensions.DependencyInjection.IServiceCollection collection)
		{
			// Calls to a [Conditional] method are dropped unless the symbol is defined, so release
			// logging exists only in builds with RELEASE defined, and debug logging only with DEBUG.
			ConfigureLoggingRelease(collection);
			ConfigureLoggingDebug(collection);
			// Singleton, so exception logging is started once, on the instance OnStartup resolves.
			collection.AddSingleton<ExceptionLogger>();

            // Transient: each consumer, such as DriverUtility below, gets its own
            // NativeLiveSyncLogger.
            collection.AddTransient<ILiveSyncLogger, NativeLiveSyncLogger>();
			collection.AddTransient<LiveSyncLoggingSource>();
            
			// Built by a factory because DriverUtility takes a fixed "Revit" label in addition to
			// its services.
			collection.AddSingleton<IDriverUtility>(services => new DriverUtility("Revit",
				services.GetRequiredService<IDriverIssueDisplayHandler>(),
				services.GetRequiredService<ILiveSyncLogger>()));

			collection.AddTransient<IFileProvider, NativeFileProvider>();
			collection.AddTransient<IProcessProvider, NativeProcessProvider>();
			collection.AddTransient<IRegistryProvider, NativeRegistryProvider>();
			collection.AddTransient<IActApp, NativeActApp>();
			collection.AddSingleton<IRevitLiveUi, LiveSyncUi>();
			// IDriverIssueDisplayHandler forwards to the IRevitLiveUi singleton, so one LiveSyncUi
			// instance serves both interfaces.
			collection.AddSingleton<IDriverIssueDisplayHandler>(services => services.GetRequiredService<IRevitLiveUi>());

			collection.AddSingleton<IApiDispatcher, ApiDispatcher>();

			collection.AddTransient<ILiveSyncConnectionFactory>(services => null);
			// Singletons such as LiveSyncManager are shared between OnLateStartup, OnShutdown and
			// any handler that depends on them.
			collection.AddSingleton<LiveSyncManager>();
			collection.AddSingleton<AxogramManager>();
            collection.AddSingleton<ColladaExport>();

			collection.AddTransient<AdditionalRenderAppearancePaths>();
			collection.AddTransient<RevitWindowUtility>();
			collection.AddSingleton<LumionVersionInformation>();
			// These factories run on first resolve and depend on the Revit objects registered in
			// OnStartup; EndPoints is derived from both the Revit and the Lumion version
			// information.
			collection.AddSingleton(services => RevitVersionInformation.Create(services.GetRequiredService<ControlledApplication>()));
			collection.AddSingleton(services => RevitMainWindow.Create(services.GetRequiredService<UIControlledApplication>()));
			collection.AddSingleton(services => EndPoints.CreateLiveSyncEndpoints(services.GetRequiredService<RevitVersionInformation>(), services.GetRequiredService<LumionVersionInformation>()));
			collection.AddSingleton<IDataStorageProvider, DataStorageProvider>();
            // Fixed configuration instances: the registry key path for options, and the folder
            // name and file prefix for log files.
            collection.AddSingleton(new OptionsConfiguration()
            {
                RegistryPath = "Software\\Act-3D\\PluginForRevit"
            });
            collection.AddSingleton(new LogFileConfiguration()
            {
                Path = "LiveSyncPlugin",
                FilePrefix = "Revit"
            });
            // Command handlers are transient, so CommandBase resolves a fresh handler on every
            // command invocation.
            collection.AddTransient<Commands.CommandAbout>();
			collection.AddTransient<Commands.CommandCameraSync>();
			collection.AddTransient<Commands.CommandEmpty>();
			collection.AddTransient<Commands.CommandExport>();
			collection.AddTransient<Commands.CommandSettings>();
			collection.AddTransient<Commands.CommandStart>();
			collection.AddTransient<Commands.CommandStop>();
			collection.AddTransient<Commands.CommandLumionViewAdaption>();
			collection.AddTransient<Dialogs.DialogAbout>();
			collection.AddTransient<Dialogs.DialogAboutLumionView>();
			collection.AddTransient<Dialogs.DialogExporter>();
			collection.AddTransient<Dialogs.DialogExporterEx>();
			collection.AddTransient<Dialogs.DialogOptionsLive>();
			collection.AddTransient<Dialogs.DialogOptionsLiveEx>();
		}

        [System.Diagnostics.Conditional("DEBUG")]
        private void ConfigureServicesDebug(Microsoft.Extensions.DependencyInjection.IServiceCollection collection)
        {
            collection.AddTransient<Commands.CommandGenerateAssetPropertyNameConstants>();
            collection.AddTransient<AssetPropertyNameConstantsGenerator>();
        }

        [System.Diagnostics.Conditional("DEBUG")]
		private void ConfigureLoggingDebug(Microsoft.Extensions.DependencyInjection.IServiceCollection collection)
		{
			ConsoleWindow.OpenConsole();
			ConsoleWindow.EnableColors();

			// Debug and above is logged in general; the EventLogger category is lowered to Trace,
			// and for the file provider any category starting with LSE is lowered to Trace as
			// well.
			collection.AddLogging(builder => builder
				.AddSimpleConsole(options =>
				{
					options.IncludeScopes = true;
					// Timestamps print as hours, minutes, seconds and four fractional digits, for
					// example 14:03:07.1234, followed by a space before the message.
					options.TimestampFormat = "HH:mm:ss.ffff ";
				})
				.SetMinimumLevel(LogLevel.Debug)
				.AddFilter(typeof(EventLogger).FullName, LogLevel.Trace)
				.AddFilter<FileLoggerProvider>("LSE", LogLevel.Trace));
			
			// The file logger is added as a provider alongside the console, so debug builds log to
			// both.
			collection.AddSingleton<ILoggerProvider, FileLoggerProvider>();
            collection.AddTransient<EventLogger>();
        }

        [System.Diagnostics.Conditional("RELEASE")]
        private void ConfigureLoggingRelease(Microsoft.Extensions.DependencyInjection.IServiceCollection collection)
        {
            // Release builds log Information and above, through the file provider only.
            collection.AddLogging(builder => builder.SetMinimumLevel(LogLevel.Information));

            collection.AddSingleton<ILoggerProvider, FileLoggerProvider>();
        }
	}
}
