/*
 * Keeps a remote LiveSync document in step with a scene tree. Callers queue snapshots through
 * PushAsync, and a background run merges everything queued into the newest snapshot; Send then
 * compares it with what was sent before. Send walks the tree into world-space meshes and lights
 * and groups the meshes by reference material. It merges each group into one triangle mesh, plus
 * an optional edge mesh, and uploads only groups whose material or geometry changed. Materials,
 * textures, lights and the sun are cached in fields so later sends can reuse or delete existing
 * document elements; textures are shared by reference count. Queued sends run one at a time under
 * a lock, and Dispose releases the textures and deletes the document.
 */
using ElraLor.Abstractions.Files;
using ElraLor.LiveSync.PluginBase.Export.Materials;
using ElraLor.LiveSync.PluginBase.Model;
using ElraLor.LiveSync.PluginBase.Threading;
using LiveSyncNET;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.InteropServices;

namespace ElraLor.LiveSync.PluginBase.LiveSync;

public class LiveSyncDocumentConnector : ILiveSyncTarget, IDisposable
{
    private readonly ILogger<LiveSyncDocumentConnector> logger;
    private readonly IFileProvider fileProvider;
    private readonly IActApp actApp;

    /// <summary>
    /// Held for the whole of a queued send, so two background runs started by PushAsync never
    /// execute Send at the same time.
    /// </summary>
    private readonly object lockObject;
    /// <summary>
    /// Snapshots waiting to be sent; each background run drains all of them and sends only the
    /// combined newest state.
    /// </summary>
    private readonly BlockingCollection<PendingChange> pending;

    /// <summary>
    /// Keyed by reference material only; a material that is not its group's reference never gets an
    /// entry.
    /// </summary>
    private readonly Dictionary<SceneMaterialId, MaterialUsage> usedMaterials;
    /// <summary>
    /// Shared textures with reference counts; guarded by locking the dictionary itself, not
    /// lockObject.
    /// </summary>
    private readonly Dictionary<TextureImageDeclaration, TextureEntry> usedTextures;
    /// <summary>
    /// The last light data and world transform sent for each scene position, used to skip unchanged
    /// lights and to delete lights that disappear.
    /// </summary>
    private readonly Dictionary<ContentDescriptor, (LightData, Matrix4x4, LightWriter)> usedLights;
    /// <summary>
    /// Created on the first sun update and reused afterwards.
    /// </summary>
    private EnvironmentWriter? environment;
    /// <summary>
    /// The last sun sent; Send compares against it so an unchanged sun position is not written
    /// again.
    /// </summary>
    private SunPosition? lastSunPosition;

    public required DocumentWriter Document { get; init; }
    public bool ExportEdges { get; set; }
    public bool SkipInteriorDetails { get; set; }
    public IMaterialNameHarmonizer? MaterialNameHarmonizer { get; set; }

    public event EventHandler? PushingChanges;

    public LiveSyncDocumentConnector(ILogger<LiveSyncDocumentConnector> logger,
                                     IFileProvider fileProvider,
                                     IActApp actApp)
    {
        this.logger = logger;
        this.fileProvider = fileProvider;
        this.actApp = actApp;

        lockObject = new object();
        pending = new BlockingCollection<PendingChange>();

        usedMaterials = new Dictionary<SceneMaterialId, MaterialUsage>();
        usedTextures = new Dictionary<TextureImageDeclaration, TextureEntry>();
        usedLights = new Dictionary<ContentDescriptor, (LightData, Matrix4x4, LightWriter)>();
    }

    /// <summary>
    /// Queues the snapshot and starts a background run. The returned task completes with rootNode
    /// once sent, fails with the send's exception, or is canceled if a later push supersedes this
    /// one before it is sent.
    /// </summary>
    public Task<SceneNode> PushAsync(SceneNode rootNode,
                                     ImmutableDictionary<SceneMaterialId, MaterialData> materials,
                                     SunPosition sunPosition)
    {
        var tcs = new TaskCompletionSource<SceneNode>();

        var pendingChange = new PendingChange
        {
            RootNode = rootNode,
            Materials = materials,
            SunPosition = sunPosition,
            Completion = tcs,
        };

        // Added before the task starts, so the run that picks it up may be this call's own task or
        // an earlier one still waiting for the lock.
        pending.Add(pendingChange);

        // Exceptions escaping SendPushedChanges are only logged; send failures already reach the
        // caller through the completion source.
        Task.Run(SendPushedChanges).FireAndForget(exception =>
        {
            logger.LogError(exception, "Upload failed");
        });

        return tcs.Task;
    }

    /// <summary>
    /// Raises PushingChanges on every run, even one that finds the queue already drained by an
    /// earlier run.
    /// </summary>
    private void SendPushedChanges()
    {
        PushingChanges?.Invoke(this, EventArgs.Empty);

        // Taking inside the lock means a run that waited behind another sees whatever arrived in
        // the meantime, and may find nothing left.
        lock (lockObject)
        {
            if (pending.TryTake(out var change))
            {
                // With A, B and C queued, A's task is canceled and A is merged with B, then B's
                // task is canceled and the result is merged with C. Only C's caller receives a
                // result, which carries C's fields, or older ones where C's are null.
                while (pending.TryTake(out var next))
                {
                    logger.LogInformation("Full sync skipped");

                    change.Completion.SetCanceled();

                    change = PendingChange.Combine(change, next);
                }

                try
                {
                    var duration = Stopwatch.StartNew();

                    Send(change.RootNode, change.Materials, change.SunPosition);

                    logger.LogInformation($"Full sync achieved, took {duration.ElapsedMilliseconds} ms");

                    change.Completion.SetResult(change.RootNode);
                }
                catch (Exception exception)
                {
                    logger.LogError(exception, "Full sync failed");

                    // Only the surviving completion gets the exception; superseded ones were
                    // already canceled.
                    change.Completion.SetException(exception);
                }
            }
        }
    }

    /// <summary>
    /// Compares a snapshot with the cached state and writes only what differs. The document is
    /// pushed only when the sun changed or a scene was given, and a given scene always counts as a
    /// change even if no element was rewritten.
    /// </summary>
    public void Send(SceneNode rootNode, ImmutableDictionary<SceneMaterialId, MaterialData> materials, SunPosition? sunPosition)
    {
        var changed = false;

        // A null sun leaves the previous one in place.
        if (sunPosition is not null && sunPosition != lastSunPosition)
        {
            changed = true;
            SendSun(sunPosition);

            lastSunPosition = sunPosition;
        }

        if (rootNode is not null && materials is not null)
        {
            changed = true;
            // Flattens the tree into world-space mesh instances and lights.
            CollectSceneContent(rootNode, out var meshes, out var lights);

            var materialGroups = GetMaterialGroups(materials);
            // Must run before meshes are uploaded, because new materials get their usedMaterials
            // entry here and UpdateMaterialMesh reads that entry by key.
            var changedMaterials = UpdateMaterials(materials, materialGroups);

            var nonEmptyMaterialIds = new HashSet<SceneMaterialId>();
            // Meshes are grouped by their group's reference material, so materials sharing a group
            // end up in one merged mesh. Every mesh's MaterialId must be a key of materials, or
            // this indexer throws.
            var groups = meshes.GroupBy(x => materialGroups[x.instance.MaterialId].ReferenceMaterial);
            foreach (var group in groups)
            {
                nonEmptyMaterialIds.Add(group.Key);
                UpdateMaterialMesh(group.Key, changedMaterials, group.ToArray());
            }

            // Runs after the loop, so reference materials that got no meshes this time have their
            // mesh elements deleted, including materials absent from this snapshot.
            UpdateEmptyMaterials(nonEmptyMaterialIds);
            UpdateLights(lights);
        }

        if (changed)
        {
            Document.Push();
            Document.InitComplete();
        }
    }

    /// <summary>
    /// Writes the camera as a new asset under the given name and pushes it directly, outside the
    /// queued send path.
    /// </summary>
    public void SendCamera(Camera camera, string name)
    {
        var liveSyncCamera = LiveSyncWriter.WriteCamera(camera);
        liveSyncCamera.Name = name;

        Document.PushCamera(liveSyncCamera);
    }

    /// <summary>
    /// Creates the environment element on first use and overwrites its environment with the written
    /// sun each time.
    /// </summary>
    public void SendSun(SunPosition sunPosition)
    {
        environment ??= Document.CreateEnvironmentElement();
        environment.SetEnvironment(LiveSyncWriter.WriteSun(sunPosition));
    }

    public void PushSyncEnabled(bool isEnabled)
    {
        // The document takes the flag as an unsigned integer: 1 for enabled, 0 for disabled.
        Document.PushSyncEnabled(isEnabled ? 1u : 0u);
    }

    /// <summary>
    /// Does nothing when the document has no stats element.
    /// </summary>
    public void SendStats(Dictionary<string, object> stats)
    {
        var statsWriter = Document.GetStatsElement();
        if (statsWriter is null)
        {
            return;
        }

        foreach (var stat in stats)
        {
            // An int is widened to long; values of other types are written as their ToString text,
            // and null values are skipped.
            switch (stat.Value)
            {
                case string v:
                    statsWriter.SetStat(stat.Key, v);
                    break;
                case int v:
                    statsWriter.SetStat(stat.Key, (long)v);
                    break;
                case long v:
                    statsWriter.SetStat(stat.Key, v);
                    break;
                case ulong v:
                    statsWriter.SetStat(stat.Key, v);
                    break;

                default:
                    var value = stat.Value?.ToString();
                    if (value is not null)
                    {
                        statsWriter.SetStat(stat.Key, value);
                    }
                    break;
            }
        }
    }

    public bool IsCloseRequested()
    {
        return Document.IsCloseRequested();
    }

    /// <summary>
    /// Releases every cached texture regardless of its reference count, then deletes the document
    /// and broadcasts DocumentClosed with argument 0.
    /// </summary>
    public void Dispose()
    {
        // Locks usedTextures, as RequestTexture and DecreaseTextureRefCount do.
        lock (usedTextures)
        {
            foreach (var entry in usedTextures.Values)
            {
                Document.DeleteElement(entry.LiveSyncWriter);
                entry.LiveSyncAsset.Dispose();
            }

            usedTextures.Clear();
        }

        DocumentCreator.DeleteDocument(Document.DocumentId);
        Document.Dispose();

        actApp.BroadcastAppNotify(Notification.DocumentClosed, 0);
    }

    /// <summary>
    /// Starts the walk at the root with an identity transform; the root's own Id heads the path
    /// chain.
    /// </summary>
    private void CollectSceneContent(SceneNode node,
                                     out List<(MeshInstance instance, Matrix4x4 transform)> meshes,
                                     out List<(ContentDescriptor, LightData, Matrix4x4, string)> lights)
    {
        meshes = new List<(MeshInstance, Matrix4x4)>();
        lights = new List<(ContentDescriptor, LightData, Matrix4x4, string)>();

        FillSceneContent(node, new ScenePath(node.Id, null), Matrix4x4.Identity, meshes, lights);
    }

    private void FillSceneContent(SceneNode node,
                                  ScenePath path,
                                  Matrix4x4 transform,
                                  List<(MeshInstance, Matrix4x4)> meshes,
                                  List<(ContentDescriptor, LightData, Matrix4x4, string)> lights)
    {
        // Returning here skips the node's whole subtree, its content and its children alike.
        if (SkipInteriorDetails && node.Category == RelevantCategory.Interior)
        {
            return;
        }

        // Row-vector order: the node's local transform applies first, then the accumulated parent
        // transform. A child translated by (1,0,0) under a parent translated by (0,2,0) ends at
        // (1,2,0).
        transform = node.Transform * transform;

        for (int i = 0; i < node.Content.Count; i++)
        {
            var item = node.Content[i];

            if (item is MeshInstance meshInstance)
            {
                meshes.Add((meshInstance, transform));
            }

            // A light is identified by its node's path plus its index in Content, so moving it to
            // another index or node makes it a new light for UpdateLights.
            if (item is LightInstance lightInstance)
            {
                ContentDescriptor descriptor = new ContentDescriptor { Path = path, ContentIndex = i };
                // The light's own transform is applied before the node's world transform.
                lights.Add((descriptor, lightInstance.Light, lightInstance.Transform * transform, lightInstance.PersistentId));
            }
        }

        foreach (var child in node.Children)
        {
            // Each child's key extends the parent's path, giving every node its own chain from the
            // root.
            FillSceneContent(child.Value, path: new ScenePath(child.Key, path), transform, meshes, lights);
        }
    }

    /// <summary>
    /// Without a harmonizer, each material is its own reference and keeps its full name, so nothing
    /// is merged.
    /// </summary>
    private Dictionary<SceneMaterialId, IMaterialNameHarmonizer.MaterialGrouping> GetMaterialGroups(ImmutableDictionary<SceneMaterialId, MaterialData> materials)
    {
        if (MaterialNameHarmonizer is not null)
        {
            return MaterialNameHarmonizer.GetMaterialGroups(materials);
        }

        var materialGroups = new Dictionary<SceneMaterialId, IMaterialNameHarmonizer.MaterialGrouping>();
        foreach (var (key, _) in materials)
        {
            materialGroups[key] = new IMaterialNameHarmonizer.MaterialGrouping
            {
                UseFullName = true,
                ReferenceMaterial = key,
            };
        }

        return materialGroups;
    }

    /// <summary>
    /// Returns the keys of existing reference materials whose data changed. Newly uploaded
    /// materials are not included, but their empty Geometry list still makes UpdateMaterialMesh
    /// upload them.
    /// </summary>
    private HashSet<SceneMaterialId> UpdateMaterials(ImmutableDictionary<SceneMaterialId, MaterialData> materials,
                                                     Dictionary<SceneMaterialId, IMaterialNameHarmonizer.MaterialGrouping> materialGroups)
    {
        var changed = new HashSet<SceneMaterialId>();

        foreach (var kv in materials)
        {
            var key = kv.Key;
            var material = kv.Value;

            var group = materialGroups[key];
            if (group.ReferenceMaterial != key)
            {
                // we use only name of the reference material
                continue;
            }

            var useFullName = group.UseFullName;

            // A change is detected by reference: a new MaterialData instance counts as changed
            // even with equal content, and an instance changed in place does not.
            if (usedMaterials.TryGetValue(key, out var materialUsage))
            {
                if (!ReferenceEquals(materialUsage.FaceMesh.Material, material))
                {
                    UpdateMaterial(materialUsage, material, useFullName);

                    changed.Add(key);
                }
            }
            else
            {
                // The edge material is decided once, at first upload; toggling ExportEdges later
                // neither adds nor removes it for this material.
                var edgeMaterial = ExportEdges ? CreateEdgeMaterial(material) : null;
                var usage = UploadMaterial(material, edgeMaterial, useFullName);
                usedMaterials[key] = usage;
            }
        }

        return changed;
    }

    /// <summary>
    /// Rewrites the existing material asset in place and keeps the same writers, then swaps in a
    /// new PaintedMesh that records the new material and its textures.
    /// </summary>
    private void UpdateMaterial(MaterialUsage materialUsage, MaterialData material, bool useFullName)
    {
        var mesh = materialUsage.FaceMesh;

        var textureTokens = new List<TextureImageDeclaration>();

        // Each texture the writer asks for goes through GetTexture, which raises the texture's
        // reference count and records it for later release.
        LiveSyncWriter.WriteMaterial(mesh.MaterialAsset,
                                     material,
                                     useFullName,
                                     GetTexture,
                                     fileProvider,
                                     logger);

        TextureAsset GetTexture(TextureImageDeclaration texture)
        {
            var entry = RequestTexture(texture);
            textureTokens.Add(texture);
            return entry.LiveSyncAsset;
        }

        mesh.MaterialWriter.SetMaterial(mesh.MaterialAsset);

        var newMesh = new PaintedMesh
        {
            Material = material,
            MaterialAsset = mesh.MaterialAsset,
            MaterialWriter = mesh.MaterialWriter,
            MeshWriter = mesh.MeshWriter,
            TextureTokens = textureTokens.ToArray(),
        };

        // The replacement keeps MeshWriter, so the uploaded geometry stays attached.
        materialUsage.FaceMesh = newMesh;

        // Old textures are released only after the new ones are requested, so a texture used by
        // both versions never drops to zero and is not deleted and recreated.
        foreach (var texture in mesh.TextureTokens)
        {
            ReleaseTexture(texture);
        }
    }

    /// <summary>
    /// Uploads the face material and the optional edge material as separate document elements. The
    /// empty geometry list makes the first UpdateMaterialMesh for them upload.
    /// </summary>
    private MaterialUsage UploadMaterial(MaterialData faceMaterial, MaterialData? edgeMaterial, bool useFullName)
    {
        var face = UploadMaterial(faceMaterial, useFullName);
        var edge = edgeMaterial is not null ? UploadMaterial(edgeMaterial, useFullName) : null;

        return new MaterialUsage
        {
            FaceMesh = face,
            EdgeMesh = edge,
            Geometry = new List<(MeshGeometry, Matrix4x4)>(),
        };
    }

    /// <summary>
    /// Creates a fresh material asset and element; no mesh element exists until UploadMesh runs.
    /// </summary>
    private PaintedMesh UploadMaterial(MaterialData material, bool useFullName)
    {
        var liveSyncMaterial = MaterialAsset.Create();

        var textureTokens = new List<TextureImageDeclaration>();

        LiveSyncWriter.WriteMaterial(liveSyncMaterial,
                                     material,
                                     useFullName,
                                     GetTexture,
                                     fileProvider,
                                     logger);

        TextureAsset GetTexture(TextureImageDeclaration texture)
        {
            var entry = RequestTexture(texture);
            textureTokens.Add(texture);
            return entry.LiveSyncAsset;
        }

        var materialWriter = Document.CreateMaterialElement();
        materialWriter.SetMaterial(liveSyncMaterial);

        return new PaintedMesh
        {
            Material = material,
            MaterialAsset = liveSyncMaterial,
            MaterialWriter = materialWriter,
            TextureTokens = textureTokens.ToArray(),
        };
    }

    /// <summary>
    /// Creates the texture asset and element on the first request and shares them afterwards. Each
    /// call adds one reference, which a matching ReleaseTexture must drop.
    /// </summary>
    private TextureEntry RequestTexture(TextureImageDeclaration request)
    {
        lock (usedTextures)
        {
            if (!usedTextures.TryGetValue(request, out var usedTexture))
            {
                var asset = LiveSyncWriter.WriteTexture(request);

                var writer = Document.CreateTextureElement();
                writer.SetTexture(asset);

                usedTexture = new TextureEntry { LiveSyncAsset = asset, LiveSyncWriter = writer };
                usedTextures.Add(request, usedTexture);
            }

            // New entries start at zero, so the first request leaves the count at one.
            usedTexture.RefCount++;

            return usedTexture;
        }
    }

    /// <summary>
    /// Deletion happens outside the lock, after the entry has already left the dictionary, so a new
    /// request for the same declaration creates a fresh texture.
    /// </summary>
    private void ReleaseTexture(TextureImageDeclaration request)
    {
        if (DecreaseTextureRefCount(request, out var entry))
        {
            Document.DeleteElement(entry.LiveSyncWriter);
            entry.LiveSyncAsset.Dispose();
        }
    }

    /// <summary>
    /// Returns true only when this call removed the last reference; an unknown declaration returns
    /// false and changes nothing.
    /// </summary>
    private bool DecreaseTextureRefCount(TextureImageDeclaration request, [MaybeNullWhen(false)] out TextureEntry entry)
    {
        lock (usedTextures)
        {
            if (usedTextures.TryGetValue(request, out entry))
            {
                entry.RefCount--;

                if (entry.RefCount == 0)
                {
                    usedTextures.Remove(request);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Picks the first map present, in this order; only that map's transformation is applied to the
    /// UVs of the whole merged mesh.
    /// </summary>
    private static TextureDeclaration? GetPrimaryTexture(MaterialAppearance appearance)
    {
        return appearance.AlbedoMap
            ?? appearance.AlphaMap
            ?? appearance.NormalMap
            ?? appearance.RoughnessMap
            ?? appearance.EmissiveMap
            ?? appearance.DisplacementMap
            ?? appearance.MetalnessMap;
    }

    /// <summary>
    /// Black albedo and no maps; the names are the face material's names with a fixed prefix.
    /// </summary>
    private static MaterialData CreateEdgeMaterial(MaterialData faceMaterial)
    {
        return new MaterialData
        {
            Name = "Edge material for " + faceMaterial.Name,
            FullName = "Edge material for " + faceMaterial.FullName,
            Appearance = new MaterialAppearance()
            {
                AlbedoColor = Vector3.Zero,
            },
        };
    }

    /// <summary>
    /// Checks every cached material, not just those in the current snapshot.
    /// </summary>
    private void UpdateEmptyMaterials(HashSet<SceneMaterialId> nonEmptyMaterials)
    {
        foreach (var kv in usedMaterials)
        {
            if (!nonEmptyMaterials.Contains(kv.Key))
            {
                ClearMaterialMeshes(kv.Value);
            }
        }
    }

    /// <summary>
    /// Deletes the mesh elements but keeps the material elements and texture references, so the
    /// material can get geometry again later.
    /// </summary>
    private void ClearMaterialMeshes(MaterialUsage materialUsage)
    {
        // With Geometry emptied, the next send that has meshes for this material fails AreSame on
        // the count and uploads again.
        materialUsage.Geometry.Clear();

        ClearMesh(materialUsage.FaceMesh);
        if (materialUsage.EdgeMesh is PaintedMesh edge)
        {
            ClearMesh(edge);
        }
    }

    /// <summary>
    /// A mesh that was never uploaded, or was already cleared, has no writer and is left alone.
    /// </summary>
    private void ClearMesh(PaintedMesh mesh)
    {
        var meshWriter = mesh.MeshWriter;
        if (meshWriter is null)
        {
            return;
        }

        Document.DeleteElement(meshWriter);
        meshWriter.ClearAll();
        meshWriter.Dispose();

        // Nulling the writer makes the next UploadMesh create a new mesh element.
        mesh.MeshWriter = null;
    }

    /// <summary>
    /// Rebuilds one merged mesh for a reference material. The work is skipped when the material is
    /// unchanged and the same geometry and transform pairs were sent last time.
    /// </summary>
    private void UpdateMaterialMesh(SceneMaterialId materialId,
                                    HashSet<SceneMaterialId> changedMaterials,
                                    (MeshInstance instance, Matrix4x4 transform)[] matMeshes)
    {
        var usage = usedMaterials[materialId];

        var material = usage.FaceMesh.Material;

        var mainTexture = GetPrimaryTexture(material.Appearance);
        // Null when the material has no map or the map has no transformation; identity is then
        // used.
        var matrix = GetUvTransform(mainTexture?.Transformation);

        // The cached list is refreshed in place with geometry and transform pairs, so the next
        // call compares against this send.
        var previousMeshes = usage.Geometry;
        if (!changedMaterials.Contains(materialId) && AreSame(previousMeshes, matMeshes))
        {
            return;
        }

        previousMeshes.Clear();
        previousMeshes.AddRange(matMeshes.Select(x => (x.instance.Geometry, x.transform)));

        // Merge builds new arrays, so the in-place UV transform below leaves the source geometry
        // untouched.
        var actMesh = Merge(matMeshes);
        ApplyUvTransform(actMesh.UVs, matrix ?? Matrix3x2.Identity);

        var triMesh = LiveSyncWriter.WriteTriangleMesh(actMesh);
        UploadMesh(usage.FaceMesh, triMesh);

        // Materials first uploaded while ExportEdges was off have no edge material, so no edges.
        if (ExportEdges && usage.EdgeMesh is PaintedMesh edgeUsage)
        {
            (var edges, var edgesCount) = GetEdges(actMesh.Indices);

            // The edge mesh reuses the merged vertices and uploads only the indices that GetEdges
            // selected.
            var edgeMesh = LiveSyncWriter.WriteEdgeMesh(actMesh, edges, edgesCount);
            UploadMesh(edgeUsage, edgeMesh);
        }
    }

    /// <summary>
    /// Creates the mesh element on first use with a single instance id 0, then binds the mesh to
    /// this painted mesh's material and sets it.
    /// </summary>
    private void UploadMesh(PaintedMesh paintedMesh, MeshAsset mesh)
    {
        if (paintedMesh.MeshWriter is null)
        {
            var meshWriter = Document.CreateMeshElement();
            meshWriter.SetInstances(new List<ulong> { 0 });

            paintedMesh.MeshWriter = meshWriter;
        }

        mesh.SetMaterial(paintedMesh.MaterialAsset);
        paintedMesh.MeshWriter.SetMesh(mesh);
    }

    /// <summary>
    /// Order does not matter: the counts must match and every current pair must be in the previous
    /// set. Duplicates collapse in the set, so [X, X, Y] compared with [X, Y, Y] counts as the
    /// same.
    /// </summary>
    private static bool AreSame(List<(MeshGeometry mesh, Matrix4x4 transform)> previous,
                                (MeshInstance instance, Matrix4x4 transform)[] current)
    {
        if (current.Length != previous.Count)
        {
            return false;
        }

        var previousSet = previous.ToHashSet();
        return current.All(x => previousSet.Contains((x.instance.Geometry, x.transform)));
    }

    /// <summary>
    /// Counts each undirected edge over all triangles and keeps it unless exactly two triangles
    /// share it, so open borders and edges shared by three or more remain. Triangles (0,1,2) and
    /// (2,1,3) share (1,2), which is dropped; the other four edges are kept, giving edgesCount 8,
    /// the number of filled ints, not of edges.
    /// </summary>
    public static (int[], int) GetEdges(int[] triangles)
    {
        // Sorting the pair makes (a,b) and (b,a) the same key.
        static (int, int) ToEdgeIndices(int i1, int i2) => (Math.Min(i1, i2), Math.Max(i1, i2));
        static void AddToEdge(Dictionary<(int, int), int> dictionary, (int, int) edge)
        {
            // Adds a zero entry when the key is missing and increments it in place with a single
            // lookup.
            ref int count = ref CollectionsMarshal.GetValueRefOrAddDefault(dictionary, edge, out _);
            count++;
        }

        var edgeUsage = new Dictionary<(int, int), int>(triangles.Length);

        // Starts at 2 and steps by 3, so each pass reads one full triangle; one or two leftover
        // indices are ignored.
        for (int i = 2; i < triangles.Length; i += 3)
        {
            var a = triangles[i - 2];
            var b = triangles[i - 1];
            var c = triangles[i];

            AddToEdge(edgeUsage, ToEdgeIndices(a, b));
            AddToEdge(edgeUsage, ToEdgeIndices(b, c));
            AddToEdge(edgeUsage, ToEdgeIndices(c, a));
        }

        // Sized for every edge, but only the first edgesCount entries are filled, so callers must
        // use that count, not the array length.
        var edges = new int[edgeUsage.Count * 2];

        var edgesCount = 0;

        foreach (var kv in edgeUsage)
        {
            if (kv.Value != 2)
            {
                edges[edgesCount++] = kv.Key.Item1;
                edges[edgesCount++] = kv.Key.Item2;
            }
        }

        return (edges, edgesCount);
    }

    /// <summary>
    /// Negated offsets apply first, then rotation in radians, then scale, following row-vector
    /// order. With OffsetU 0.5, ScaleU 2 and no rotation, u = 0.75 becomes (0.75 - 0.5) * 2 = 0.5.
    /// </summary>
    private static Matrix3x2? GetUvTransform(TextureTransformation? data)
    {
        if (data == null)
        {
            return null;
        }

        var translate = Matrix3x2.CreateTranslation((float)-data.OffsetU, (float)-data.OffsetV);
        var rotate = Matrix3x2.CreateRotation((float)data.RotationAngle);
        var scale = Matrix3x2.CreateScale((float)data.ScaleU, (float)data.ScaleV);

        return translate * rotate * scale;
    }

    private static void ApplyUvTransform(Vector2[] uvs, Matrix3x2 transformation)
    {
        for (int i = 0; i < uvs.Length; ++i)
        {
            var uv = Vector2.Transform(uvs[i], transformation);
            // V is flipped after the transform, so v = 0.25 is stored as 0.75.
            uv.Y = 1.0f - uv.Y;

            uvs[i] = uv;
        }
    }

    /// <summary>
    /// Concatenates all instances into one world-space mesh. Each instance's indices are shifted by
    /// the number of points already added: if the first instance has 4 points, the second's index 0
    /// becomes 4.
    /// </summary>
    private static MeshGeometry Merge((MeshInstance instance, Matrix4x4 transform)[] meshes)
    {
        var points = new List<Vector3>();
        var normals = new List<Vector3>();
        var uvs = new List<Vector2>();
        var indices = new List<int>();

        foreach (var mesh in meshes)
        {
            var transform = mesh.transform;
            // A negative determinant (a mirroring transform) reverses the index order here and a
            // positive one keeps it, so the winding still agrees with the transformed normals.
            // Double-sided copies below use the opposite order, so the two sides always face away
            // from each other.
            var transformSwapsOrientation = transform.GetDeterminant() < 0;

            var geometry = mesh.instance.Geometry;

            var offset = points.Count;

            // Points, normals and UVs are appended in step, so index i refers to the same vertex
            // in all three arrays; this requires each geometry's three arrays to have equal
            // length.
            points.AddRange(geometry.Points.Select(x => Vector3.Transform(x, transform)));
            normals.AddRange(geometry.Normals.Select(x => Vector3.TransformNormal(x, transform)));
            uvs.AddRange(geometry.UVs);

            // Reversing the flat index list reverses every triangle and the triangle order at
            // once: (0,1,2,3,4,5) becomes (5,4,3,2,1,0).
            indices.AddRange((transformSwapsOrientation ? geometry.Indices.AsEnumerable().Reverse() : geometry.Indices).Select(x => x + offset));

            if (geometry.IsDoubleSided)
            {
                // this is extremely inefficient!
                // the proper way is to keep the original geometry, send it with different transforms and different face orientation flags
                // however, since we need to change orientation here anyway, the proper way would have to be implemented
                // elsewhere, probably in DocumentWriter
                offset = points.Count;

                points.AddRange(geometry.Points.Select(x => Vector3.Transform(x, transform)));
                // The back copy's normals are negated so they point out of the reversed faces.
                normals.AddRange(geometry.Normals.Select(x => -Vector3.TransformNormal(x, transform)));
                uvs.AddRange(geometry.UVs);

                indices.AddRange((transformSwapsOrientation ? geometry.Indices : geometry.Indices.AsEnumerable().Reverse()).Select(x => x + offset));
            }
        }

        return new MeshGeometry
        {
            Points = points.ToArray(),
            Normals = normals.ToArray(),
            UVs = uvs.ToArray(),
            Indices = indices.ToArray(),
        };
    }

    /// <summary>
    /// Deletes lights that are no longer present, then writes new lights and those whose data or
    /// transform changed; unchanged lights are skipped.
    /// </summary>
    private void UpdateLights(List<(ContentDescriptor descriptor, LightData light, Matrix4x4 transform, string persistentId)> lights)
    {
        var availableLights = lights.Select(x => x.descriptor).ToHashSet();

        // Iterates over a copy because entries are removed from usedLights inside the loop.
        foreach (var kv in usedLights.ToList())
        {
            if (!availableLights.Contains(kv.Key))
            {
                var lightWriter = kv.Value.Item3;
                Document.DeleteElement(lightWriter.ElementId);

                lightWriter.Dispose();
                usedLights.Remove(kv.Key);
            }
        }

        foreach (var light in lights)
        {
            LightWriter writer;
            if (usedLights.TryGetValue(light.descriptor, out var sent))
            {
                if (light.transform == sent.Item2 && light.light == sent.Item1)
                {
                    continue;
                }

                writer = sent.Item3;
            }
            else
            {
                writer = Document.CreateLightElement();
            }

            var asset = LiveSyncWriter.WriteLight(light.light, light.transform, light.persistentId);
            writer.SetLight(asset);

            // A null or empty name leaves the writer's existing name untouched.
            if (light.light.Name is not null and not "")
            {
                writer.SetName(light.light.Name);
            }

            // Stores what was sent so the next call can compare against it.
            usedLights[light.descriptor] = (light.light, light.transform, writer);
        }
    }

    /// <summary>
    /// One queued snapshot together with the task its caller awaits.
    /// </summary>
    private class PendingChange
    {
        public required SceneNode RootNode { get; init; }
        public required ImmutableDictionary<SceneMaterialId, MaterialData> Materials { get; init; }
        public SunPosition? SunPosition { get; init; }
        public required TaskCompletionSource<SceneNode> Completion { get; init; }

        /// <summary>
        /// Later values win field by field, falling back to the earlier change's values; the
        /// completion is always the later one, whose caller is the one still waiting.
        /// </summary>
        public static PendingChange Combine(PendingChange first, PendingChange second)
        {
            return new PendingChange
            {
                RootNode = second.RootNode ?? first.RootNode,
                Materials = second.Materials ?? first.Materials,
                SunPosition = second.SunPosition ?? first.SunPosition,
                Completion = second.Completion,
            };
        }
    }

    /// <summary>
    /// Cached state for one reference material across sends.
    /// </summary>
    private class MaterialUsage
    {
        // these values are recreated when the material changes
        public required PaintedMesh FaceMesh { get; set; }
        public required PaintedMesh? EdgeMesh { get; set; }

        // these values are preserved when the material changes
        public required List<(MeshGeometry mesh, Matrix4x4 transform)> Geometry { get; init; }
    }

    /// <summary>
    /// A material element plus its optional mesh element. TextureTokens holds one entry per texture
    /// request made while writing the material, and each entry is released once.
    /// </summary>
    private class PaintedMesh
    {
        public required MaterialData Material { get; init; }
        public required MaterialAsset MaterialAsset { get; init; }
        public required MaterialWriter MaterialWriter { get; init; }
        public MeshWriter? MeshWriter { get; set; }
        public required TextureImageDeclaration[] TextureTokens { get; init; }
    }

    /// <summary>
    /// A shared texture asset and element; RefCount counts the outstanding requests for it.
    /// </summary>
    private class TextureEntry
    {
        public required TextureAsset LiveSyncAsset { get; init; }
        public required TextureWriter LiveSyncWriter { get; init; }
        public int RefCount { get; set; }
    }

    /// <summary>
    /// A light's identity in the scene: its node's path and its index in that node's Content.
    /// </summary>
    private readonly record struct ContentDescriptor
    {
        public required ScenePath Path { get; init; }
        public required int ContentIndex { get; init; }
    }
}
