/*
 * Keeps one Session per Revit Document in a dictionary and drives it from two sides:
 * StartPauseResume starts, pauses or resumes the session of the given document, while the
 * DocumentChanged, ViewActivated and Idling handlers subscribed in OnStartup feed it. Changed and
 * deleted element ids gather in each session, and while it plays every change event exports just
 * that delta and stores the push task, which the next Idling waits for before sending its stats.
 * Idling also ends sessions whose viewer asked to close and sends the active view's camera when
 * camera sync is on. OnStartup must run before anything else, and OnShutdown unsubscribes and
 * closes every session.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ElraLor.Abstractions.Files;
using ElraLor.LiveSync.PluginBase.LiveSync;
using ElraLor.LiveSync.PluginBase.Model;
using ElraLor.LiveSync.Revit.Export;
using LiveSyncNET;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.Revit.LiveSync;

/// <summary>
/// Runs the live sync sessions, one per document: start (connect, find or launch the viewer, first
/// export), pause / resume, pushing document changes while playing, camera sync and stop. Every state
/// change is shown through <see cref="IRevitLiveUi"/>.
/// </summary>
public class LiveSyncManager
{
    /// <summary>
    /// Bounds both the first push in Start and the waits in OnIdling; Wait returns false after 30 s
    /// without cancelling the push, and Start goes on regardless of that result.
    /// </summary>
    private static readonly TimeSpan PushTimeout = TimeSpan.FromSeconds(30);

    private readonly ILogger<LiveSyncManager> _logger;
    private readonly ILogger<LiveSyncDocumentConnector> _connectorLogger;
    private readonly UIApplication _uiApplication;
    private readonly IRevitLiveUi _ui;
    private readonly ILiveSyncConnectionFactory _connectionFactory;
    private readonly IActApp _actApp;
    private readonly AxogramManager _axogramManager;
    private readonly ColladaExport _export;
    private readonly IFileProvider _fileProvider;
    /// <summary>
    /// Entries are added only in Start and removed only in Close, so there is at most one session
    /// per document.
    /// </summary>
    private readonly Dictionary<Document, Session> _sessions = new();
    /// <summary>
    /// One switch shared by all sessions; only the session of the active view's document is ever
    /// sent a camera.
    /// </summary>
    private bool _cameraSync;

    public LiveSyncManager(ILogger<LiveSyncManager> logger,
                           ILogger<LiveSyncDocumentConnector> connectorLogger,
                           UIApplication uiApplication,
                           IRevitLiveUi ui,
                           ILiveSyncConnectionFactory connectionFactory,
                           IActApp actApp,
                           AxogramManager axogramManager,
                           ColladaExport export,
                           IFileProvider fileProvider)
    {
        _logger = logger;
        _connectorLogger = connectorLogger;
        _uiApplication = uiApplication;
        _ui = ui;
        _connectionFactory = connectionFactory;
        _actApp = actApp;
        _axogramManager = axogramManager;
        _export = export;
        _fileProvider = fileProvider;
    }

    /// <summary>While on and playing, the active 3D view's camera is sent whenever the view or its camera changes.</summary>
    public bool CameraSync
    {
        get => _cameraSync;
        set
        {
            // Clearing LastCamera makes the next SendCameraIfChanged send even an unchanged
            // camera, so switching sync on moves the viewer at once.
            _cameraSync = value;
            foreach (var session in _sessions.Values)
            {
                session.LastCamera = null;
            }
            SendCameraIfChanged();
            UpdateUi();
        }
    }

    public void OnStartup(UIControlledApplication application)
    {
        // The same three handlers are removed in OnShutdown; without this subscription nothing is
        // pushed after the first export.
        _uiApplication.Application.DocumentChanged += OnDocumentChanged;
        _uiApplication.ViewActivated += OnViewActivated;
        _uiApplication.Idling += OnIdling;
        UpdateUi();
    }

    public void OnShutdown(UIControlledApplication application)
    {
        _uiApplication.Application.DocumentChanged -= OnDocumentChanged;
        _uiApplication.ViewActivated -= OnViewActivated;
        _uiApplication.Idling -= OnIdling;
        StopAllConnections(false);
    }

    /// <summary>Starts a session for the document, or pauses / resumes the one it has.</summary>
    public void StartPauseResume(UIDocument uiDocument, LiveSyncConnectionType connectionType)
    {
        // With no session a new one is started; a session in any other state than Play or Pause
        // gets only the UI refresh below.
        if (!_sessions.TryGetValue(uiDocument.Document, out var session))
        {
            Start(uiDocument.Document, connectionType);
        }
        else if (session.State == LiveSyncState.Play)
        {
            // The viewer is told sync is off, but OnDocumentChanged still collects ids, so Resume
            // can send them.
            session.Connector!.PushSyncEnabled(false);
            session.State = LiveSyncState.Pause;
        }
        else if (session.State == LiveSyncState.Pause)
        {
            // Order matters: State must be Play before SendCameraIfChanged, which returns early
            // otherwise, and Push sends what was collected during the pause.
            session.Connector!.PushSyncEnabled(true);
            session.State = LiveSyncState.Play;
            Push(session);
            SendCameraIfChanged();
        }
        UpdateUi();
    }

    /// <summary>Ends every session: the connectors close their viewer documents.</summary>
    public void StopAllConnections(bool updateUi)
    {
        // Copied first because Close removes each session from the dictionary being enumerated.
        foreach (var session in _sessions.Values.ToList())
        {
            Close(session);
        }
        if (updateUi)
        {
            UpdateUi();
        }
    }

    private void Start(Document document, LiveSyncConnectionType connectionType)
    {
        // A failed check was already shown through IDriverIssueDisplayHandler.
        if (!_axogramManager.ValidateDrivers())
        {
            _logger.LogWarning("Live sync not started: graphics drivers not accepted");
            return;
        }

        // Registered before connecting, in state Prepare, so the catch below can remove it through
        // Close.
        var session = _sessions[document] = new Session(document);
        try
        {
            session.Connection = Connect();
            // Null when an already running viewer is used, else the PID of the launched one.
            var viewerPid = FindViewer(session.Connection);
            session.Connector = new LiveSyncDocumentConnector(_connectorLogger, _fileProvider, _actApp)
            {
                Document = DocumentCreator.CreateDocument(session.Connection, document.Title)
            };
            var export = _export.Export(document);
            // First push is the full export; it is waited for here, unlike later pushes, which
            // Idling waits for.
            session.Connector.PushAsync(export.Root, export.Materials, export.Sun!).Wait(PushTimeout);
            _axogramManager.NotifyDocumentCreated(viewerPid);
            session.Connector.SendStats(export.Stats);
            // Play is set only after the export, push and stats succeeded; camera sync checks for
            // Play, so it runs after.
            session.State = LiveSyncState.Play;
            _logger.LogInformation("Live sync ({Type}) of {Title} started", connectionType, document.Title);
            SendCameraIfChanged();
        }
        catch (Exception ex)
        {
            // Any other exception is wrapped as ConnectionFailed with its message, so the dialog
            // always has a UserMessage; Close copes with a half-built session.
            var startException = ex as AxogramStartException
                                 ?? new AxogramStartException(AxogramStartFailure.ConnectionFailed, "Live sync start failed: " + ex.Message, null, ex);
            _logger.LogError(startException, "Live sync start failed");
            Close(session);
            TaskDialog.Show("Axogram", startException.UserMessage);
        }
    }

    private ILiveSyncProducer Connect()
    {
        try
        {
            return _connectionFactory.CreateConnection(new Producer("Revit"));
        }
        catch (Exception ex)
        {
            throw new AxogramStartException(AxogramStartFailure.ConnectionFailed, "LiveSync connection failed: " + ex.Message, null, ex);
        }
    }

    /// <summary>An active viewer first (newest); else a launched one, whose PID is returned.</summary>
    private int? FindViewer(ILiveSyncProducer connection)
    {
        // Highest Version wins: with running viewers at versions 3 and 5, version 5 is used and no
        // PID is returned.
        var active = _actApp.GetActiveApps(app => app.Type == ActAppType.Axogram).OrderByDescending(app => app.Version).FirstOrDefault();
        if (active != null)
        {
            _logger.LogInformation("Syncing with active Axogram {Version}", active.Version);
            return null;
        }
        return _axogramManager.LaunchViewer(connection.Port, connection.ProducerId);
    }

    private void Close(Session session)
    {
        // Each disposal is null-conditional, so Close also ends a session whose Start failed
        // before the connector or connection existed.
        _sessions.Remove(session.Document);
        _export.Forget(session.Document);
        session.Connector?.Dispose();
        session.Connection?.Dispose();
    }

    /// <summary>Exports what changed since the last push and queues it; Idling waits for it.</summary>
    private void Push(Session session)
    {
        // Nothing collected means no export and the stored Pending task is left as it is.
        if (session.Changed.Count + session.Deleted.Count == 0)
        {
            return;
        }
        // Copies are passed because both sets are cleared right after.
        var export = _export.Update(session.Document, session.Changed.ToList(), session.Deleted.ToList());
        session.Changed.Clear();
        session.Deleted.Clear();
        session.PendingStats = export.Stats;
        // Not awaited here; the task and its stats are kept for the next Idling.
        session.Pending = session.Connector!.PushAsync(export.Root, export.Materials, export.Sun!);
    }

    private void OnDocumentChanged(object? sender, DocumentChangedEventArgs args)
    {
        // Changes in documents without a session are ignored.
        if (!_sessions.TryGetValue(args.GetDocument(), out var session))
        {
            return;
        }
        // Views are not exported; a changed view camera is followed by camera sync instead.
        session.Changed.UnionWith(args.GetModifiedElementIds().Concat(args.GetAddedElementIds()).Where(id => session.Document.GetElement(id) is not View));
        session.Deleted.UnionWith(args.GetDeletedElementIds());
        // Keeps the sets disjoint: an element modified and then deleted, say id 5, ends up only in
        // Deleted {5}.
        session.Changed.ExceptWith(session.Deleted);
        // While paused the ids only accumulate.
        if (session.State == LiveSyncState.Play)
        {
            Push(session);
        }
    }

    private void OnViewActivated(object? sender, ViewActivatedEventArgs args)
    {
        UpdateUi();
        SendCameraIfChanged();
    }

    /// <summary>Finishes queued pushes (then sends their stats), ends sessions the viewer closed, follows the camera.</summary>
    private void OnIdling(object? sender, IdlingEventArgs args)
    {
        var disconnected = false;
        // Copied because Close can remove sessions during the loop.
        foreach (var session in _sessions.Values.ToList())
        {
            if (session.Pending is { } pending)
            {
                // Cleared before waiting, so a failed or timed-out push is not waited on again at
                // the next Idling.
                session.Pending = null;
                try
                {
                    // On timeout the stats are dropped; a faulted push surfaces as
                    // AggregateException, is logged and the session keeps running.
                    if (pending.Wait(PushTimeout))
                    {
                        session.Connector!.SendStats(session.PendingStats!);
                    }
                }
                catch (AggregateException ex)
                {
                    _logger.LogError(ex, "Live sync push failed");
                }
            }
            // Polled on every Idling; the viewer closing its document ends the session here.
            if (session.Connector!.IsCloseRequested())
            {
                _logger.LogInformation("Viewer closed {Title}", session.Document.Title);
                Close(session);
                disconnected = true;
            }
        }
        if (disconnected)
        {
            UpdateUi();
        }
        // Runs on every Idling, so camera moves inside the same view are sent too.
        SendCameraIfChanged();
    }

    private void SendCameraIfChanged()
    {
        var view = _uiApplication.ActiveUIDocument?.ActiveView;
        // Sends only with sync on, an active view whose document has a session, and that session
        // playing.
        if (!_cameraSync || view == null || !_sessions.TryGetValue(view.Document, out var session) || session.State != LiveSyncState.Play)
        {
            return;
        }
        var camera = ColladaExport.ExportCamera(view);
        // Skipped only when both the camera (compared with ==) and the view name match the last
        // sent ones; another view with the same camera is still sent.
        if (camera == null || (camera == session.LastCamera && view.Name == session.LastCameraName))
        {
            return;
        }
        session.Connector!.SendCamera(camera, view.Name);
        session.LastCamera = camera;
        session.LastCameraName = view.Name;
    }

    private void UpdateUi()
    {
        var uiDocument = _uiApplication.ActiveUIDocument;
        // None when there is no active document or it has no session.
        var state = uiDocument != null && _sessions.TryGetValue(uiDocument.Document, out var session) ? session.State : LiveSyncState.None;
        _ui.Update(new DynamicRevitUiState
        {
            State = state,
            CameraSyncAvailable = uiDocument?.ActiveView is View3D { IsPerspective: true },
            CameraSyncEnabled = _cameraSync,
        });
    }

    /// <summary>
    /// State of one document's sync, owned by the manager and only touched from Revit's event and
    /// command calls.
    /// </summary>
    private sealed class Session(Document document)
    {
        public Document Document { get; } = document;
        /// <summary>
        /// Prepare until Start finishes; Start then sets Play, or Close removes the session.
        /// </summary>
        public LiveSyncState State { get; set; } = LiveSyncState.Prepare;
        public ILiveSyncProducer? Connection { get; set; }
        public LiveSyncDocumentConnector? Connector { get; set; }
        public HashSet<ElementId> Changed { get; } = new();
        public HashSet<ElementId> Deleted { get; } = new();
        /// <summary>
        /// Set together with PendingStats in Push and consumed in OnIdling.
        /// </summary>
        public Task? Pending { get; set; }
        public Dictionary<string, object>? PendingStats { get; set; }
        /// <summary>
        /// Null forces the next camera to be sent; the CameraSync setter clears it.
        /// </summary>
        public Camera? LastCamera { get; set; }
        public string? LastCameraName { get; set; }
    }
}
