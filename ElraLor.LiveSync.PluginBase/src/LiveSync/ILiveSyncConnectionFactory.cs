/*
 * Declares a single factory method that turns an IProducer into an ILiveSyncProducer connection.
 */
using LiveSyncNET;

namespace ElraLor.LiveSync.PluginBase.LiveSync;

public interface ILiveSyncConnectionFactory
{
    ILiveSyncProducer CreateConnection(IProducer producer);
}
