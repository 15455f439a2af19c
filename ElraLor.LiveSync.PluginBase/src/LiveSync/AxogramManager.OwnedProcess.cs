/*
 * Starts and tracks one external Axogram process, launched with a router port and producer id, and
 * tells its top-level windows when a document has been created. Open disposes any process it
 * already holds, then searches for the executable: on Windows it tries a path stored in the
 * current user's registry first, then each parent directory of the executing assembly. The process
 * field is shared state, so NotifyDocumentCreated only acts after a successful Open has stored a
 * process. Development mode lets Open report success even when no process was started.
 */
using Microsoft.Extensions.Logging;
using System;
using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Processes;
using ElraLor.Abstractions.Registry;
using System.Linq;
using LiveSyncNET;

namespace ElraLor.LiveSync.PluginBase.LiveSync
{
    /// <summary>
    /// Manages Axogram - answers for its detection, launch and execution of commands.
    /// </summary>
    public partial class AxogramManager : IDisposable
    {
        /// <summary>
        /// Holds the process from the last successful launch; it is null before Open, after
        /// Dispose, or when a launch returned null.
        /// </summary>
        private IProcess axogramProcess;

        public void Dispose()
        {
            if (axogramProcess != null)
            {
                axogramProcess.Dispose();
                // Clearing the field lets Dispose be called again safely and makes
                // NotifyDocumentCreated skip until the next Open.
                axogramProcess = null;
            }
        }

        public bool Open(int port, Guid producerId)
        {
            // Releases any process held from an earlier Open before a new one is launched, so the
            // field never keeps a stale instance.
            Dispose();

            return CreateAxogramProcess(port, producerId);
        }

        public void NotifyDocumentCreated()
        {
            if (axogramProcess != null)
            {
                if (axogramProcess.HasExited)
                {
                    _logger.LogError("Axogram exited before DocumentCreated event was transmitted!");

                    return;
                }

                // Collects the top-level windows owned by the process id; a process that has not
                // created its windows yet yields none, so the message cannot be sent.
                var wnds = WinUtils.FindTopWindows(axogramProcess.Id, false);
                if (wnds != null && wnds.Any())
                {
                    foreach (ulong wnd in wnds)
                    {
                        // Send AppMessage to Axogram to notify that the document is ready
                        if (_actApp.SendAppMessage(wnd, "document_created") != 0)
                        {
                            // A nonzero result from SendAppMessage counts as a failed delivery;
                            // the loop still tries the remaining windows.
                            _logger.LogWarning("DocumentCreated message couldn't be delivered");
                        }
                    }
                }
                else
                {
                    _logger.LogWarning("Couldn't find any windows that belong to current Axogram process. It's possible that Axogram failed to initialize or didn't initialize yet.");

                    return;
                }
            }
            else
            {
                _logger.LogInformation("Skipping DocumentCreated event");
            }
        }

        /// <summary>
        /// Creates Axogram process and stores it in <see cref="axogramProcess"/> field.
        /// </summary>
        private bool CreateAxogramProcess(int port, Guid producerId)
        {
            if (OperatingSystem.IsWindows())
            {
                //   Axogram may have stored its path in registry. Let's try it first.
                using (var axogramKey = _registryProvider.CurrentUser.OpenSubKey(@"Software\Act-3D\Axogram"))
                {
                    // A missing key or a non-string value both leave axogramPath null, which falls
                    // through to the folder search.
                    var axogramPath = axogramKey?.GetValue("path") as string;
                    if (axogramPath != null)
                    {
                        var fileInfo = _fileProvider.GetFileInfo(axogramPath);
                        if (fileInfo.Exists)
                        {
                            // If the registry path fails to launch, control falls through to the
                            // folder search instead of returning false.
                            if (LaunchAxogram(axogramPath, port, producerId))
                            {
                                _logger.LogInformation("Axogram was launched using path stored in registry");

                                return true;
                            }
                        }
                    }
                }
            }

            //  Otherwise take the executing assembly location and go up until a directory
            //  with an "Axogram" sub-directory containing the executable is found.
            var location = System.Reflection.Assembly.GetExecutingAssembly().Location;
            if (!string.IsNullOrEmpty(location))
            {
                // Walks upward from the assembly's directory; GetDirectoryName returns null above
                // the root, which ends the loop. For C:\a\b\plugin.dll it tests C:\a\b, then C:\a,
                // then C:\.
                for (var directory = System.IO.Path.GetDirectoryName(location); directory != null;
                    directory = System.IO.Path.GetDirectoryName(directory))
                {
                    string candidatePath;
                    if (TestAxogramPath(directory, out candidatePath))
                    {
                        // A failed launch moves on to the next parent directory.
                        if (LaunchAxogram(candidatePath, port, producerId))
                        {
                            return true;
                        }
                    }
                }
            }

            // Reached only when no launch succeeded, so axogramProcess is null; in development
            // mode Open still returns true and NotifyDocumentCreated will just log a skip.
            if (IsDevModeEnabled())
            {
                _logger.LogInformation("Development mode is ON - continue without launching Axogram");

                return true;
            }

            return false;
        }

        private bool TestAxogramPath(string directory, out string candidatePath)
        {
            // The candidate is always <directory>\Axogram\Axogram.exe.
            candidatePath = System.IO.Path.Combine(directory, "Axogram", "Axogram.exe");

            var fileInfo = _fileProvider.GetFileInfo(candidatePath);
            return fileInfo.Exists;
        }

        private bool LaunchAxogram(string path, int port, Guid producerId)
        {
            _logger.LogInformation("Launching new Axogram instance.");

            // For port 5000 the arguments are "-router_port=5000 -producer_id=" followed by the
            // Guid in its default hyphenated form.
            axogramProcess = _processProvider.Start(path, $"-router_port={port} -producer_id={producerId}");
            return axogramProcess != null;
        }

    }
}
