/*
 * Texture sources report whether their image can be loaded and push it into a texture asset,
 * either from a file path or from in-memory bytes. A file source is valid only with a non-empty
 * path that the file provider reports as existing. Memory sources hash their bytes once with
 * SHA-256 at construction and compare by that hash, so equal contents give equal sources.
 */
using ElraLor.Abstractions.Files;
using LiveSyncNET;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace ElraLor.LiveSync.PluginBase.Export.Materials;

public abstract record TextureSource
{
	protected TextureSource(TextureSource original) { }
	protected TextureSource() { }

	public abstract bool IsValid(IFileProvider fileProvider);
	public abstract void UploadToAsset(TextureAsset asset);
}

public sealed record FileTextureSource : TextureSource
{
	[SetsRequiredMembers]
	private FileTextureSource(FileTextureSource original) : base(original)
	{
		Path = original.Path;
	}

	public required string Path { get; init; }

	public override bool IsValid(IFileProvider fileProvider) => !string.IsNullOrEmpty(Path) && fileProvider.GetFileInfo(Path).Exists;
	public override void UploadToAsset(TextureAsset asset)
	{
		asset.Load(Path);
		asset.GenerateArgbData();
	}
}

public sealed record MemoryTextureSource : TextureSource
{
	private readonly string hash;

	public byte[] Data { get; } 

	public MemoryTextureSource(byte[] data)
	{
		Data = data;
		
		using SHA256 hasher = SHA256.Create();
		// The 32-byte digest becomes 95 characters: 32 hex pairs joined by 31 dashes.
		hash = BitConverter.ToString(hasher.ComputeHash(data));
	}

	public override bool IsValid(IFileProvider fileProvider) => Data.Length > 0;
	public override void UploadToAsset(TextureAsset asset) => asset.Load(Data);

	public bool Equals(MemoryTextureSource? other) => other != null && hash == other.hash;
	public override int GetHashCode() => hash.GetHashCode();

	private MemoryTextureSource(MemoryTextureSource original) : base(original)
	{
		Data = original.Data;
		hash = original.hash;
	}
}
