/*
 * Runs as a Revit external application: it builds a dependency-injection container, finishes
 * startup later through an external event, and tears everything down when Revit shuts down.
 * OnStartup registers Revit's objects and the plugin's services, builds the provider, starts
 * logging and creates the UI and dispatcher singletons. It then raises an event whose handler
 * captures the UIApplication and calls OnLateStartup, which registers the app and starts
 * LiveSyncManager. The serviceProvider and logger fields are shared by all three lifecycle
 * methods. OnShutdown shuts down the UI and the manager before disposing the container.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Processes;
using ElraLor.Abstractions.Registry;
using ElraLor.LiveSync;
using ElraLor.LiveSync.PluginBase;
using ElraLor.LiveSync.PluginBase.Logging;
using ElraLor.LiveSync.PluginBase.LiveSync;
using ElraLor.LiveSync.Revit;
using ElraLor.LiveSync.Revit.Commands;
using ElraLor.LiveSync.Revit.Data;
using ElraLor.LiveSync.Revit.Dialogs;
using ElraLor.LiveSync.Revit.Export;
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.LiveSync;
using ElraLor.LiveSync.Revit.Threading;
using ElraLor.LiveSync.Revit.Utilities;
using LiveSyncNET;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.Revit
{
  public class AxogramPluginForRevit : IExternalApplication
  {
    /// <summary>
    /// Null until OnStartup builds the container; ServiceProvider exposes it with a null-forgiving
    /// operator, so reading it before startup yields null.
    /// </summary>
    private ServiceProvider? serviceProvider;
    private ILogger? logger;

    public IServiceProvider ServiceProvider => serviceProvider!;

    /// <summary>
    /// Invoked after the default registrations, so for single-service resolution its registrations
    /// take precedence, because Microsoft DI returns the last one registered.
    /// </summary>
    internal Action<IServiceCollection>? ConfigureServicesOverride { get; set; }

    public Result OnStartup(UIControlledApplication application)
    {
      try
      {
        // Both locals are captured by closures: uiApplication stays null until the event handler
        // runs.
        UIApplication? uiApplication = null;
        // The handle is assigned after Create, but the handler reads the captured variable only
        // when it runs, so it frees the allocated handle. Until then the handle keeps the
        // ExternalEvent object reachable even after this method returns.
        GCHandle handle = default;

        ExternalEvent exEvent = ExternalEvent.Create(new LateStartEvent(app =>
        {
          handle.Free();

          uiApplication = app;
          OnLateStartup();
        }));
        handle = GCHandle.Alloc(exEvent);
        // Raise only signals Revit; the handler runs later, after this method has set
        // serviceProvider and logger.
        exEvent.Raise();

        var collection = new ServiceCollection()
                         .AddSingleton(application)
                         .AddSingleton(application.ControlledApplication)
                         .AddSingleton(provider => uiApplication ?? throw new InvalidOperationException("can't access UIApplication yet"))
                         .AddSingleton(provider => provider.GetRequiredService<UIApplication>().Application);

        ConfigureServices(collection);
        ConfigureServicesOverride?.Invoke(collection);

        serviceProvider = collection.BuildServiceProvider();
      }
      catch (Exception ex)
      {
        Console.WriteLine($"Exception configuring services: {ex}");
        return Result.Failed;
      }

      // Failures before a logger exists go to the console; the later block can use the logger.
      try
      {
        logger = serviceProvider.GetRequiredService<ILogger<AxogramPluginForRevit>>();
        logger.LogInformation("OnStartup");
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
        return Result.Failed;
      }

      try
      {
        serviceProvider.GetRequiredService<ExceptionLogger>().StartLoggingExceptions();
        serviceProvider.GetRequiredService<EnvironmentLogger>().LogEnvironment();

        // GetService tolerates a missing registration: EventLogger is added only by the DEBUG
        // logging setup, so in other builds this step is skipped.
        serviceProvider.GetService<EventLogger>()?.StartLogging();
        serviceProvider.GetRequiredService<LiveSyncLoggingSource>().StartLogging();

        // force allocation
        serviceProvider.GetRequiredService<IApiDispatcher>();
        serviceProvider.GetRequiredService<IRevitLiveUi>();

        return Result.Succeeded;
      }
      catch (Exception ex)
      {
        logger.LogCritical(ex, "OnStartup failed");
        return Result.Failed;
      }
    }

    /// <summary>
    /// Called from the external event handler once Revit supplies a UIApplication; it relies on the
    /// logger and container that OnStartup created.
    /// </summary>
    public void OnLateStartup()
    {
      // use logger to verify delayed startup
      try
      {
        logger!.LogInformation("OnLateStartup");

        var application = ServiceProvider.GetRequiredService<UIControlledApplication>();
        var versionInformation = ServiceProvider.GetRequiredService<LumionVersionInformation>();
        var actApp = ServiceProvider.GetRequiredService<IActApp>();
        // Version.Parse throws on a malformed AssemblyVersion; the catch below logs the failure
        // and the exception is not rethrown.
        actApp.RegisterApp(ActAppType.ElraLorRevitAxogramAPI,
                           ActAppVariant.Addon,
                           ActAppRole.Source,
                           Version.Parse(versionInformation.AssemblyVersion));

        var manager = ServiceProvider.GetRequiredService<LiveSyncManager>();
        manager.OnStartup(application);
      }
      catch (Exception ex)
      {
        // ignored
        logger!.LogCritical(ex, "OnLateStartup failed");
      }
    }

    /// <summary>
    /// The UI and the manager are shut down before the container is disposed. Disposing also
    /// disposes the disposable services the container created, so nothing may be resolved
    /// afterwards.
    /// </summary>
    public Result OnShutdown(UIControlledApplication application)
    {
      try
      {
        logger!.LogInformation("OnShutdown");

        var axogramUi = ServiceProvider.GetRequiredService<IRevitLiveUi>();
        axogramUi.OnShutdown(application);

        var manager = ServiceProvider.GetRequiredService<LiveSyncManager>();
        manager.OnShutdown(application);

        serviceProvider!.Dispose();

        return Result.Succeeded;
      }
      catch (Exception ex)
      {
        logger!.LogCritical(ex, "OnShutdown failed");

        return Result.Failed;
      }
    }

    private void ConfigureServices(IServiceCollection collection)
    {
      // Both calls carry Conditional attributes, so the compiler keeps each one only when RELEASE
      // or DEBUG is defined respectively.
      ConfigureLoggingRelease(collection);
      ConfigureLoggingDebug(collection);

      collection.AddSingleton<ExceptionLogger>();
      collection.AddSingleton<EnvironmentLogger>();

      // Logging setup
      collection.AddTransient<LiveSyncLoggingSource>();
      collection.AddTransient<ILiveSyncLogger, NativeLiveSyncLogger>();

      // LiveSync driver setup (before axogram app)
      collection.AddSingleton<IDriverUtility>(services => new DriverUtility("Revit",
                                                                            services.GetRequiredService<IDriverIssueDisplayHandler>(),
                                                                            services.GetRequiredService<ILiveSyncLogger>()));

      // Driver utilities
      collection.AddTransient<IFileProvider, NativeFileProvider>();
      collection.AddTransient<IProcessProvider, NativeProcessProvider>();
      collection.AddTransient<IRegistryProvider, NativeRegistryProvider>();

      // OpenAxogram setup
      collection.AddTransient<IActApp, NativeActApp>();

      collection.AddSingleton<IRevitLiveUi, AxogramUi>();
      // Forwards the interface to the same AxogramUi singleton, so driver issues are shown by the
      // instance registered as IRevitLiveUi.
      collection.AddSingleton<IDriverIssueDisplayHandler>(services => services.GetRequiredService<IRevitLiveUi>());

      collection.AddSingleton<IApiDispatcher, ApiDispatcher>();
      collection.AddSingleton<ILiveSyncConnectionFactory, LiveSyncConnectionFactory>();
      collection.AddSingleton<LiveSyncManager>();

      collection.AddSingleton<AxogramManager>();

      // Exporter
      collection.AddSingleton<ColladaExport>();

      collection.AddTransient<AdditionalRenderAppearancePaths>();

      collection.AddTransient<RevitWindowUtility>();

      collection.AddSingleton<LumionVersionInformation>();
      // Factories run on first resolution, reading the Revit objects registered in OnStartup.
      collection.AddSingleton(services => RevitVersionInformation.Create(services.GetRequiredService<ControlledApplication>()));
      collection.AddSingleton(services => RevitMainWindow.Create(services.GetRequiredService<UIControlledApplication>()));

      // The endpoints combine Revit and plugin version data, so both version singletons are
      // created when EndPoints is first resolved.
      collection.AddSingleton<EndPoints>(services => RevitEndPoints.CreateAxogramEndpoints(services.GetRequiredService<RevitVersionInformation>(),
                                                                                           services.GetRequiredService<LumionVersionInformation>()));
      collection.AddSingleton<IDataStorageProvider, DataStorageProvider>();

      // Ready-made instances are registered, so every consumer gets this same object.
      collection.AddSingleton(new OptionsConfiguration
      {
        RegistryPath = @"Software\Act-3D\AxogramPlugin\Revit" // Axogram plugin
      });

      collection.AddSingleton(new LogFileConfiguration
      {
        Path = "AxogramPlugin", //Axogram plugin
        FilePrefix = "Revit"
      });

      collection.AddSingleton(new PluginConfiguration
      {
        CadHostName = "Revit"
      });

      collection.AddTransient<CommandAboutAxogram>();

      collection.AddTransient<CommandStartAxogram>();
      collection.AddTransient<CommandStop>();
      collection.AddTransient<CommandCameraSync>();
      // Removed in non-DEBUG builds, so the asset-property generator commands exist only in debug
      // builds.
      ConfigureServicesDebug(collection);

      collection.AddTransient<DialogAboutAxogram>();
    }

    [Conditional("DEBUG")]
    private void ConfigureServicesDebug(IServiceCollection collection)
    {
      collection.AddTransient<CommandGenerateAssetPropertyNameConstants>();
      collection.AddTransient<AssetPropertyNameConstantsGenerator>();
    }

    [Conditional("DEBUG")]
    private void ConfigureLoggingDebug(IServiceCollection collection)
    {
      ConsoleWindow.OpenConsole();
      ConsoleWindow.EnableColors();

      // Debug output goes to a console window at Debug level, with Trace allowed for EventLogger,
      // and file logging at Trace for the "LSE" category and EnvironmentLogger.
      collection.AddLogging(builder => builder
                                       .AddSimpleConsole(options =>
                                       {
                                         options.IncludeScopes = true;
                                         options.TimestampFormat = "HH:mm:ss.ffff ";
                                       })
                                       .SetMinimumLevel(LogLevel.Debug)
                                       .AddFilter(typeof(EventLogger).FullName, LogLevel.Trace)
                                       .AddFilter<FileLoggerProvider>("LSE", LogLevel.Trace)
                                       .AddFilter<FileLoggerProvider>(typeof(EnvironmentLogger).FullName, LogLevel.Trace));

      collection.AddSingleton<ILoggerProvider, FileLoggerProvider>();
      collection.AddTransient<EventLogger>();
    }

    [Conditional("RELEASE")]
    private void ConfigureLoggingRelease(IServiceCollection collection)
    {
      // Release builds log at Information and above, except EnvironmentLogger, which reaches the
      // file logger at Trace.
      collection.AddLogging(builder => builder
                                       .SetMinimumLevel(LogLevel.Information)
                                       .AddFilter<FileLoggerProvider>(typeof(EnvironmentLogger).FullName, LogLevel.Trace));

      collection.AddSingleton<ILoggerProvider, FileLoggerProvider>();
    }

    /// <summary>
    /// Adapts a delegate to Revit's IExternalEventHandler so the late-start callback can run when
    /// Revit executes the external event.
    /// </summary>
    private class LateStartEvent : IExternalEventHandler
    {
      private Action<UIApplication> method;

      public LateStartEvent(Action<UIApplication> method)
      {
        this.method = method;
      }

      public void Execute(UIApplication app)
      {
        // Passes Revit's UIApplication to the callback, which captures it for the container and
        // continues startup.
        method(app);
      }

      public string GetName()
      {
        // The label returned here is what Revit reports for this external event.
        return "Start Lumion Plugin";
      }
    }
  }
}
