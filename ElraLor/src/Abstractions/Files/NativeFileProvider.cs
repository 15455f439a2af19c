/*
 * Builds native wrappers straight from the given path without checking that it exists; relative
 * paths resolve against the current directory.
 */
using System.IO;

namespace ElraLor.Abstractions.Files;

public class NativeFileProvider : IFileProvider
{
    public IFileInfo GetFileInfo(string subpath)
    {
        return new NativeFileInfo(new FileInfo(subpath));
    }

    public IDirectoryContents GetDirectoryContents(string subpath)
    {
        return new NativeDirectoryContents(new NativeDirectoryInfo(new DirectoryInfo(subpath)));
    }
}
