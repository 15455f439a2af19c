/*
 * An enumerable directory listing that can also report and create its directory.
 */
using System.Collections.Generic;

namespace ElraLor.Abstractions.Files;

public interface IDirectoryContents : IEnumerable<IFileInfo>
{
    bool Exists { get; }
    void Create();
}
