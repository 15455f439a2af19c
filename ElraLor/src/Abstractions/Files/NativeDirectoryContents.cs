/*
 * Exposes a NativeDirectoryInfo only as directory contents, forwarding enumeration, the existence
 * check and creation to it unchanged.
 */
using System.Collections;
using System.Collections.Generic;

namespace ElraLor.Abstractions.Files;

public class NativeDirectoryContents(NativeDirectoryInfo info) : IDirectoryContents
{
	public IEnumerator<IFileInfo> GetEnumerator() => info.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	public bool Exists => info.Exists;

	public void Create() => info.Create();
}
