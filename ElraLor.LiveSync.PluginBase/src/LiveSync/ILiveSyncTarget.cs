using System.Collections.Generic;

using ElraLor.LiveSync.PluginBase.Export.Materials;
using ElraLor.LiveSync.PluginBase.Model;

using LiveSyncNET;

using System;
using System.Threading.Tasks;
using System.Collections.Immutable;

namespace ElraLor.LiveSync.PluginBase.LiveSync;

/// <summary>
/// <para><b>Thread Safety:</b> Members of this interface are not safe for concurrent use by multiple threads,
/// even if documented otherwise.</para>
/// </summary>
public interface ILiveSyncTarget : IDisposable
{
    /// <summary>
    /// Returns the root node as the target reports it after the push; callers must not overlap this
    /// call with other members, since the interface is not safe for concurrent use.
    /// </summary>
    Task<SceneNode> PushAsync(SceneNode rootNode, ImmutableDictionary<SceneMaterialId, MaterialData> materials, SunPosition sunPosition);
    void SendCamera(Model.Camera camera, string name);
    void PushSyncEnabled(bool isEnabled);
    void SendStats(Dictionary<string, object> stats);
    bool IsCloseRequested();
}
