/*
 * Creates LiveSync producer connections by passing each given producer, together with the logger
 * injected once at construction, to LiveSyncProducer.Create.
 */
using LiveSyncNET;

namespace ElraLor.LiveSync.PluginBase.LiveSync;

/// <inheritdoc/>
public class LiveSyncConnectionFactory : ILiveSyncConnectionFactory
{
    private readonly ILiveSyncLogger _liveSyncLogger;

    public LiveSyncConnectionFactory(ILiveSyncLogger liveSyncLogger)
    {
        _liveSyncLogger = liveSyncLogger;
    }

    /// <inheritdoc/>
    public ILiveSyncProducer CreateConnection(IProducer producer) => LiveSyncProducer.Create(producer, _liveSyncLogger);
}
