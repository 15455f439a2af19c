/*
 * Builds LiveSync producers by passing each given producer, together with the logger supplied at
 * construction, to LiveSyncProducer.Create.
 */
using LiveSyncNET;

namespace ElraLor.LiveSync.PluginBase.LiveSync
{
    /// <summary>
    /// This class implements default LiveSync connection factory.
    /// </summary>
    public partial class LiveSyncConnectionFactory : ILiveSyncConnectionFactory
    {
        private readonly ILiveSyncLogger _liveSyncLogger;

        public LiveSyncConnectionFactory(ILiveSyncLogger liveSyncLogger)
        {
            _liveSyncLogger = liveSyncLogger;
        }

        public ILiveSyncProducer CreateConnection(IProducer producer)
        {
            // Every connection this factory creates shares the same logger instance.
            return LiveSyncProducer.Create(producer, _liveSyncLogger);
        }
    }
}
