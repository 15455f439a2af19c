/*
 * A started process reduced to its id and exit state; it is disposable.
 */
using System;

namespace ElraLor.Abstractions.Processes;

public interface IProcess : IDisposable
{
    bool HasExited { get; }

    int Id { get; }
}
