/*
 * Forwards IProcess members to a Process and disposes that Process when disposed itself.
 */
using System.Diagnostics;

namespace ElraLor.Abstractions.Processes;

public class NativeProcess(Process process) : IProcess
{
    public bool HasExited => process.HasExited;

    public int Id => process.Id;

    public void Dispose() => process.Dispose();
}
