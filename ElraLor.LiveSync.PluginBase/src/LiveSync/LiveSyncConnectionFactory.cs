/*
 * Creates LiveSync producer connections by passing each given producer, together with the logger
 * injected once at construction, to LiveSyncProducer.Create.
 */
using LiveSyncNET;

namespace ElraLor.LiveSync.PluginBase.LiveSync;

/// <inheritdoc/>
public partial class LiveSyncConnectionFactory : ILiveSyncConnectionFactory
{
}
