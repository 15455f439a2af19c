using System;
using System.IO;

namespace ElraLor.Abstractions.Files;

//
// Summary:
//     Represents a file in the given file system.
public interface IFileInfo
{
    //
    // Summary:
    //     True if the file exists.
    bool Exists { get; }

    //
    // Summary:
    //     The length of the file in bytes.
    long Length { get; }

    //
    // Summary:
    //     The path to the file, including the file name.
    string? PhysicalPath { get; }

    //
    // Summary:
    //     The name of the file or directory, not including any path.
    string Name { get; }

    //
    // Summary:
    //     When the file was last modified
    DateTimeOffset LastModified { get; }

    //
    // Summary:
    //     True for a directory.
    bool IsDirectory { get; }

    //
    // Summary:
    //     Return the contents of the file as a readonly stream. Caller should dispose
    //     stream when complete.
    //
    // Returns:
    //     The contents of the file.
    Stream CreateReadStream();

    /// <summary>
    /// The mode controls whether the file is created or truncated; the caller disposes the stream.
    /// </summary>
    Stream CreateWriteStream(FileMode mode);
    void Delete();
}
