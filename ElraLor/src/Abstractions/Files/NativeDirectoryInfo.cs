/*
 * Adapts a DirectoryInfo so that one object serves both as an entry in a parent's listing and as a
 * listing of its own children. Each child is wrapped as a NativeDirectoryInfo or a NativeFileInfo
 * according to its type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace ElraLor.Abstractions.Files;

public class NativeDirectoryInfo(DirectoryInfo info) : IFileInfo, IDirectoryContents
{
    private IEnumerable<IFileInfo>? entries;

    public bool Exists => info.Exists;

    public void Create() => info.Create();

    /// <summary>
    /// A directory has no byte length or stream here, so these file-only members throw rather than
    /// return a value.
    /// </summary>
    public long Length => throw new NotSupportedException();

    public string PhysicalPath => info.FullName;

    public string Name => info.Name;

    public DateTimeOffset LastModified => info.LastWriteTimeUtc;

    public bool IsDirectory => true;

    public Stream CreateReadStream()
    {
        throw new InvalidOperationException();
    }

    public Stream CreateWriteStream(FileMode mode)
    {
        throw new InvalidOperationException();
    }

    public void Delete() => info.Delete();

    public IEnumerator<IFileInfo> GetEnumerator()
    {
        // Each call rebuilds entries, so every GetEnumerator lists the directory afresh, and the
        // wrapping Select runs lazily as items are read.
        EnsureInitialized();
        return entries.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    [MemberNotNull(nameof(entries))]
    private void EnsureInitialized()
    {
        IEnumerable<IFileInfo> fileInfos;
        try
        {
            // Any FileSystemInfo that is neither a DirectoryInfo nor a FileInfo hits the default
            // arm, which throws ArgumentOutOfRangeException.
            fileInfos = info.EnumerateFileSystemInfos()
                .Select<FileSystemInfo, IFileInfo>(fileSystemInfo => fileSystemInfo switch
                    {
                        DirectoryInfo directoryInfo => new NativeDirectoryInfo(directoryInfo),
                        FileInfo fileInfo => new NativeFileInfo(fileInfo),
                        _ => throw new ArgumentOutOfRangeException(nameof(fileSystemInfo))
                    });
        }
        catch (Exception ex) when (ex is DirectoryNotFoundException or IOException)
        {
            // A missing directory or an I/O failure while opening the listing gives an empty
            // sequence instead of an exception.
            fileInfos = Array.Empty<IFileInfo>();
        }

        entries = fileInfos;
    }
}
