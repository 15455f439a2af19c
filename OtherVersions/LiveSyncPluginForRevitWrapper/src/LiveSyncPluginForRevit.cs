/*
 * Drives the plugin's lifetime inside Revit. OnStartup builds the dependency-injection container,
 * starts the loggers and creates the dispatcher and UI singletons. It also raises a one-shot
 * external event whose handler captures the UIApplication and then calls OnLateStartup.
 * UIApplication and Application can be resolved only after that event has run, so anything needing
 * them must wait for late startup. OnShutdown shuts down the UI and LiveSyncManager and then
 * disposes the container. Conditional methods choose the debug or the release logging set-up at
 * build time.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Processes;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync.Revit.Commands;
using ElraLor.LiveSync.Revit.Data;
using ElraLor.LiveSync.Revit.Dialogs;
using ElraLor.LiveSync.Revit.Export;
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.Logging;
using ElraLor.LiveSync.Revit.LiveSync;
using ElraLor.LiveSync.Revit.Threading;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Exception = System.Exception;

namespace ElraLor.LiveSync.Revit
{
    public class LiveSyncPluginForRevit : IExternalApplication
    {
        /// <summary>
        /// Runs in three stages. Errors before a logger exists can only go to the console, and each
        /// stage returns Failed on its own error.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // Both locals are captured by the event's lambda: uiApplication is filled in when
                // the event runs, and handle is assigned after the lambda is created so the lambda
                // can free it.
                UIApplication? uiApplication = null;
                GCHandle handle = default;
                // Raise only queues the event; Revit calls the handler later, when it is able to
                // run external events. This is the point where a UIApplication first becomes
                // available.
                var externalEvent = ExternalEvent.Create(new LateStartEvent((app) =>
                {
                    handle.Free();
                    uiApplication = app;
                    OnLateStartup();
                }));
                // The GC handle keeps the ExternalEvent from being collected before it fires. The
                // handler frees it on its single run.
                handle = GCHandle.Alloc(externalEvent);
                externalEvent.Raise();

                var services = new ServiceCollection();
                services.AddSingleton<UIControlledApplication>(application);
                services.AddSingleton<ControlledApplication>(application.ControlledApplication);
                // Throws InvalidOperationException until the late-start event has stored the
                // UIApplication. Resolving it, or Application below, during OnStartup fails.
                services.AddSingleton<UIApplication>(provider => uiApplication ?? throw new InvalidOperationException("can't access UIApplication yet"));
                services.AddSingleton<Application>(provider => provider.GetRequiredService<UIApplication>().Application);
                ConfigureServices(services);
                // The override runs after the default registrations, so for single-service
                // resolution its registrations take precedence.
                ConfigureServicesOverride?.Invoke(services);
                serviceProvider = services.BuildServiceProvider();
            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception configuring services: {e}");
                return Result.Failed;
            }

            try
            {
                logger = serviceProvider.GetRequiredService<ILogger<LiveSyncPluginForRevit>>();
                logger.LogInformation("OnStartup");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return Result.Failed;
            }

            try
            {
                serviceProvider.GetRequiredService<ExceptionLogger>().StartLoggingExceptions();
                // EventLogger is registered only in DEBUG builds, so it is fetched optionally.
                serviceProvider.GetService<EventLogger>()?.StartLogging();
                serviceProvider.GetRequiredService<LiveSyncLoggingSource>().StartLogging();
                // These two are resolved only so that their singletons are built now, during
                // startup.
                serviceProvider.GetRequiredService<IApiDispatcher>();
                //Temporary subscription to UI side
                serviceProvider.GetRequiredService<IRevitLiveUi>();
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                logger.LogCritical(e, "OnStartup failed");
                return Result.Failed;
            }


        }

        /// <summary>
        /// Called from the late-start event handler. It registers the app using the version parsed
        /// from AssemblyVersion, then starts LiveSyncManager. A malformed version string makes
        /// Version.Parse throw, which is logged here and not passed back to Revit.
        /// </summary>
        public void OnLateStartup()
        {
            try
            {
                logger.LogInformation("OnLateStartup");
                var application = ServiceProvider.GetRequiredService<UIControlledApplication>();
                var lorderoVersion = ServiceProvider.GetRequiredService<LorderoVersionInformation>();
                var actApp = ServiceProvider.GetRequiredService<IActApp>();
                               
                
                actApp.RegisterApp(
                    ConstDefinition.ActAppType,
                    ConstDefinition.ActAppVariant,
                    ConstDefinition.ActAppRole,
                    Version.Parse(lorderoVersion.AssemblyVersion)
                    );
                
                var liveSyncManager = ServiceProvider.GetRequiredService<LiveSyncManager>();
                if (liveSyncManager is not null)
                {
                    liveSyncManager.OnStartup(application);
                }
            }
            catch (Exception e)
            {
                logger.LogCritical(e, "OnLateStartup failed");
            }
        }

        /// <summary>
        /// Order matters: the UI and LiveSyncManager shut down while their dependencies are still
        /// alive, and only then is the container disposed. An exception earlier in the sequence
        /// skips the Dispose and returns Failed.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                logger.LogInformation("OnShutdown");
                var ui = ServiceProvider.GetRequiredService<IRevitLiveUi>();
                ui.OnShutdown(application);
                var liveSyncManager = ServiceProvider.GetRequiredService<LiveSyncManager>();
                liveSyncManager.OnShutdown(application);
                serviceProvider.Dispose();
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                logger.LogCritical(e, "OnShutdown failed");
                return Result.Failed;
            }
        }

        /// <summary>
        /// The Conditional methods called here are compiled in only when their symbol is defined.
        /// In a DEBUG build the release logging call is therefore dropped, and the reverse.
        /// </summary>
        private void ConfigureServices(IServiceCollection collection)
        {
            ConfigureLoggingRelease(collection);
            ConfigureLoggingDebug(collection);
            collection.AddSingleton<ExceptionLogger>();
            collection.AddTransient<LiveSyncLoggingSource>();
            collection.AddTransient<ILiveSyncLogger, NativeLiveSyncLogger>();
            // The issue display handler this needs resolves to the same LiveSyncUi singleton that
            // serves IRevitLiveUi.
            collection.AddSingleton<IDriverUtility>(services =>
            {
                return new DriverUtility("Revit", services.GetRequiredService<IDriverIssueDisplayHandler>(), services.GetRequiredService<ILiveSyncLogger>());
            });
            collection.AddTransient<IFileProvider, NativeFileProvider>();
            collection.AddTransient<IProcessProvider, NativeProcessProvider>();
            collection.AddTransient<IRegistryProvider, NativeRegistryProvider>();
            collection.AddTransient<IActApp, NativeActApp>();
            
            collection.AddSingleton<IRevitLiveUi, LiveSyncUi>();
            // Reuses the IRevitLiveUi singleton by casting it. Resolution throws
            // InvalidCastException if that UI type does not implement IDriverIssueDisplayHandler.
            collection.AddSingleton<IDriverIssueDisplayHandler>(services => (IDriverIssueDisplayHandler)services.GetRequiredService<IRevitLiveUi>());
            collection.AddSingleton<IApiDispatcher, ApiDispatcher>();

            collection.AddTransient<ILiveSyncConnectionFactory>(services => null);
            collection.AddSingleton<LiveSyncManager>();
            collection.AddSingleton<AxogramManager>();
            collection.AddSingleton<ColladaExport>();
            collection.AddTransient<AdditionalRenderAppearancePaths>();
            collection.AddTransient<RevitWindowUtility>();
            collection.AddSingleton<LorderoVersionInformation>();
            collection.AddSingleton<RevitVersionInformation>(services => RevitVersionInformation.Create(
                services.GetRequiredService<ControlledApplication>()));
            collection.AddSingleton<RevitMainWindow>(services => RevitMainWindow.Create(services.GetRequiredService<UIControlledApplication>()));
            // Endpoints are derived from both the Revit and the plugin version information.
            collection.AddSingleton<EndPoints>(services =>
                EndPoints.CreateLiveSyncEndpoints(
                    services.GetRequiredService<RevitVersionInformation>(),
                    services.GetRequiredService<LorderoVersionInformation>()
                    ));
            collection.AddSingleton<IDataStorageProvider, DataStorageProvider>();
            collection.AddSingleton<OptionsConfiguration>(new OptionsConfiguration
            {
                RegistryPath = "Software\\Act-3D\\PluginForRevit"
            });
            collection.AddSingleton<LogFileConfiguration>(new LogFileConfiguration()
            {
                Path = "LiveSyncPlugin",
                FilePrefix = "Revit"
            });
            
            // Command handlers and dialogs are transient, so each CommandBase run gets a fresh
            // handler instance.
            collection.AddTransient<CommandAbout>();
            collection.AddTransient<CommandCameraSync>();
            collection.AddTransient<CommandEmpty>();
            collection.AddTransient<CommandExport>();
            collection.AddTransient<CommandSettings>();
            collection.AddTransient<CommandStart>();
            collection.AddTransient<CommandStop>();
            collection.AddTransient<CommandLorderoViewAdaption>();
            collection.AddTransient<DialogAbout>();
            collection.AddTransient<DialogAboutLorderoView>();
            collection.AddTransient<DialogExporter>();
            collection.AddTransient<DialogExporterEx>();
            collection.AddTransient<DialogOptionsLive>();
            collection.AddTransient<DialogOptionsLiveEx>();
            ConfigureServicesDebug(collection);
        }

        /// <summary>
        /// Debug-only extras: the command and generator for asset property name constants.
        /// </summary>
        [Conditional("DEBUG")]
        private void ConfigureServicesDebug(IServiceCollection collection)
        {
            collection.AddTransient<CommandGenerateAssetPropertyNameConstants>();
            collection.AddTransient<AssetPropertyNameConstantsGenerator>();
        }
        [Conditional("DEBUG")]
        private void ConfigureLoggingDebug(IServiceCollection collection)
        {
            // Opens a console window for the console logger below to write to.
            ConsoleWindow.OpenConsole();
            ConsoleWindow.EnableColors();
            collection.AddLogging(builder => builder
                .AddSimpleConsole(options =>
                {
                    options.IncludeScopes = true;
                    // Prints times such as "14:03:27.0512 " in front of each entry.
                    options.TimestampFormat = "HH:mm:ss.ffff ";
                })
                .SetMinimumLevel(LogLevel.Debug)
                .AddFilter(typeof(EventLogger).FullName, LogLevel.Trace)
                .AddFilter<FileLoggerProvider>("LSE", LogLevel.Trace));
            collection.AddSingleton<ILoggerProvider, FileLoggerProvider>();
            collection.AddTransient<EventLogger>();
        }

        [Conditional("RELEASE")]
        private void ConfigureLoggingRelease(IServiceCollection collection)
        {
            // Release builds log from Information upward and add the file logger but no console.
            collection.AddLogging(builder => builder.SetMinimumLevel(LogLevel.Information));
            collection.AddSingleton<ILoggerProvider, FileLoggerProvider>();
        }

        /// <summary>
        /// Null until OnStartup has built the container; the null-forgiving operator hides that.
        /// </summary>
        public IServiceProvider ServiceProvider => serviceProvider!;
        
        private ServiceProvider? serviceProvider;
        private ILogger<LiveSyncPluginForRevit>? logger;
        
        /// <summary>
        /// Extra registrations applied after ConfigureServices, before the container is built.
        /// </summary>
        internal Action<IServiceCollection>? ConfigureServicesOverride { get; set; }
        
        /// <summary>
        /// Adapts a delegate to IExternalEventHandler. GetName supplies the name Revit uses for the
        /// event.
        /// </summary>
        private class LateStartEvent(Action<UIApplication> method) : IExternalEventHandler
        {
            public void Execute(UIApplication app)
            {
                method(app);
            }
            
            public string GetName() => "Start Lordero Plugin";
        }
    }
}
