/*
 * Adapts a FileInfo to IFileInfo and opens streams by its full path. Write streams take exclusive
 * access, so any other open of the file fails until that stream is disposed.
 */
using System;
using System.IO;

namespace ElraLor.Abstractions.Files;

public class NativeFileInfo(FileInfo info) : IFileInfo
{
    public bool Exists => info.Exists;

    public long Length => info.Length;

    public string PhysicalPath => info.FullName;

    public string Name => info.Name;

    public DateTimeOffset LastModified => info.LastWriteTimeUtc;

    public bool IsDirectory => false;

    public Stream CreateReadStream()
    {
        return System.IO.File.OpenRead(PhysicalPath);
    }

    public Stream CreateWriteStream(FileMode mode)
    {
        return System.IO.File.Open(PhysicalPath, mode, FileAccess.Write, FileShare.None);
    }

    public void Delete() => info.Delete();
}
