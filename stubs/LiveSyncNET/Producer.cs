// Stand-in for the renderer SDK (LiveSyncNET): producers, which listen on a loopback port, and their documents.
using System.Net;
using System.Net.Sockets;

namespace LiveSyncNET;

/// <summary>The app that produces documents; its name is shown by the viewer.</summary>
public interface IProducer
{
    string Name { get; }
}

public sealed record Producer(string Name) : IProducer;

public interface ILiveSyncProducer : IDisposable
{
    IProducer Producer { get; }
    int Port { get; }
    Guid ProducerId { get; }
}

public sealed class LiveSyncProducer : ILiveSyncProducer
{
    private readonly TcpListener _listener;
    private readonly ILiveSyncLogger _logger;

    private LiveSyncProducer(IProducer producer, ILiveSyncLogger logger)
    {
        Producer = producer;
        _logger = logger;
        _listener = new TcpListener(IPAddress.Loopback, 0);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
    }

    public IProducer Producer { get; }
    public int Port { get; }
    public Guid ProducerId { get; } = Guid.NewGuid();

    /// <summary>Opens the producer's loopback port; viewers find it there or in this process.</summary>
    public static ILiveSyncProducer Create(IProducer producer, ILiveSyncLogger logger)
    {
        var result = new LiveSyncProducer(producer, logger);
        logger.Log(ILiveSyncLogger.LevelEnum.Info, $"producer '{producer.Name}' listening on port {result.Port}");
        return result;
    }

    public void Dispose()
    {
        _listener.Stop();
        _logger.Log(ILiveSyncLogger.LevelEnum.Info, $"producer '{Producer.Name}' closed port {Port}");
    }
}

public static class DocumentCreator
{
    private static ulong _lastId;

    /// <summary>Creates a document of the producer; every running viewer receives it.</summary>
    public static DocumentWriter CreateDocument(ILiveSyncProducer producer, string name)
    {
        var sent = new SentDocument(Interlocked.Increment(ref _lastId), name, producer.Producer.Name, producer.Port);
        Router.Open(sent);
        Logger.Write(LoggerLevel.INFO, $"document {sent.Id} '{name}' created");
        return new DocumentWriter(sent);
    }

    /// <summary>Closes the document in every viewer.</summary>
    public static void DeleteDocument(ulong documentId)
    {
        Router.Close(documentId);
        Logger.Write(LoggerLevel.INFO, $"document {documentId} deleted");
    }
}

/// <summary>Open documents and running viewers; a new document goes to every running viewer.</summary>
internal static class Router
{
    internal static readonly object Sync = new();
    private static readonly List<SentDocument> Documents = new();
    private static readonly List<StandInViewer> Viewers = new();

    internal static void Open(SentDocument document)
    {
        lock (Sync)
        {
            Documents.Add(document);
            Viewers.ForEach(v => v.Documents.Add(document));
        }
    }

    internal static void Close(ulong documentId)
    {
        lock (Sync)
        {
            foreach (var document in Documents.Where(d => d.Id == documentId))
            {
                document.IsOpen = false;
                document.Log.Add("document closed");
            }
            Documents.RemoveAll(d => d.Id == documentId);
        }
    }

    internal static void Attach(StandInViewer viewer)
    {
        lock (Sync)
        {
            Viewers.Add(viewer);
            viewer.Documents.AddRange(Documents);
        }
    }

    internal static void Detach(StandInViewer viewer)
    {
        lock (Sync)
        {
            Viewers.Remove(viewer);
            viewer.Documents.ForEach(d => d.CloseRequested = true);
        }
    }
}

/// <summary>What a document has sent so far, as the viewers hold it.</summary>
internal sealed class SentDocument(ulong id, string name, string producer, int port)
{
    public ulong Id { get; } = id;
    public string Name { get; } = name;
    public string Producer { get; } = producer;
    public int Port { get; } = port;
    public bool IsOpen { get; set; } = true;
    public bool InitComplete { get; set; }
    public bool? SyncEnabled { get; set; }
    public bool CloseRequested { get; set; }
    public SortedDictionary<ulong, ElementSnapshot> Elements { get; } = new();
    public Dictionary<string, string> Stats { get; } = new();
    public List<string> Cameras { get; } = new();
    public List<string> Log { get; } = new();
    public int Pushes { get; set; }
}

internal sealed record ElementSnapshot(string Kind, string Label, string Text);
