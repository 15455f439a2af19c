/*
 * Loads a second copy of its own assembly into a private AssemblyLoadContext, which resolves
 * dependencies from the assembly's location. It creates the real LiveSyncPluginForRevit from that
 * copy and forwards Revit's startup and shutdown calls to it. FindApplication lets command code
 * reach the real plugin whether it was loaded through this wrapper or directly.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit;

/// <summary>
/// Dummy wrapper for LiveSyncPluginForRevit to allow it to use other versions of external assemblies that LiveSyncForRevit needs.
/// </summary>
public class LiveSyncPluginForRevitWrapper : IExternalApplication
{
    /// <summary>
    /// Resolves managed and native dependencies through AssemblyDependencyResolver for the plugin
    /// path. Returning null or IntPtr.Zero hands the lookup back to the default resolution.
    /// </summary>
    private class PluginLoadContext(string pluginPath) : AssemblyLoadContext
    {
        private readonly AssemblyDependencyResolver _resolver = new AssemblyDependencyResolver(pluginPath);
        
        protected override Assembly? Load(AssemblyName assemblyName)
        {
            string? assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
            if (assemblyPath is not null)
            {
                return LoadFromAssemblyPath(assemblyPath);
            }

            return null;
        }
        
        protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
        {
            string? libraryPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
            if (libraryPath is not null)
            {
                return LoadUnmanagedDllFromPath(libraryPath);
            }
            return IntPtr.Zero;
        }
    }

    public IExternalApplication Redirection { get; }

    public LiveSyncPluginForRevitWrapper()
    {
        var assembly = typeof(LiveSyncPluginForRevitWrapper).Assembly;
        var assemblyLoadContext = new PluginLoadContext(assembly.Location);
        // Types in this copy are distinct from the same-named types in the wrapper's own context.
        // That is why the instance is held only as IExternalApplication.
        var redirectionAssembly = assemblyLoadContext.LoadFromAssemblyName(assembly.GetName());
        this.Redirection = (IExternalApplication)redirectionAssembly.CreateInstance(typeof(LiveSyncPluginForRevit).FullName!)!;
    }

    /// <summary>
    /// Matches the wrapper by type name, not by type, because the caller may run in the isolated
    /// copy, where typeof gives a different Type. The dynamic call then reads Redirection across
    /// contexts. With no wrapper it falls back to a directly loaded plugin, and Single throws if
    /// there is none or more than one.
    /// </summary>
    public static LiveSyncPluginForRevit FindApplication(ExternalApplicationArray applications)
    {
        var searchName = typeof(LiveSyncPluginForRevitWrapper).FullName;
        var loadedApplications = applications.Cast<IExternalApplication>();
        var loadedWrapper = loadedApplications.SingleOrDefault(x => x.GetType().FullName == searchName);
        return loadedWrapper == null ? applications.OfType<LiveSyncPluginForRevit>().Single()
            : (LiveSyncPluginForRevit)((dynamic)loadedWrapper).Redirection;
    }
    
    public Result OnStartup(UIControlledApplication application)
    {
        return Redirection.OnStartup(application);
    }
    
    public Result OnShutdown(UIControlledApplication application)
    {
        return Redirection.OnShutdown(application);
    }
}
