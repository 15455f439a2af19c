using System.Text;

namespace ElraLor.Abstractions.Files;

public static class FileInfoExtensions
{
	/// <summary>
	/// Buffers the whole file in memory; the stream's capacity is taken from Length, but CopyTo still
	/// grows it if the file has become larger.
	/// </summary>
	public static byte[] ReadAllBytes(this IFileInfo file)
	{
		using var memoryStream = new MemoryStream((int)file.Length);
		using var stream = file.CreateReadStream();
		stream.CopyTo(memoryStream);
		return memoryStream.ToArray();
	}

	/// <summary>
	/// Reads the whole file as one string: UTF-8 unless a byte order mark names another
	/// encoding.
	/// </summary>
	public static string ReadAllText(this IFileInfo file)
	{
		using var stream = file.CreateReadStream();
		using var reader = new StreamReader(stream, Encoding.UTF8);
		return reader.ReadToEnd();
	}

	/// <summary>
	/// FileMode.Create truncates an existing file or creates a new one.
	/// </summary>
	public static void WriteAllBytes(this IFileInfo file, byte[] content)
	{
		using var stream = file.CreateWriteStream(FileMode.Create);
		stream.Write(content, 0, content.Length);
	}

	/// <summary>
	/// Text is written in StreamWriter's default encoding, which is UTF-8 without a BOM, so
	/// ReadAllText reads it back.
	/// </summary>
	public static void WriteAllText(this IFileInfo file, string text)
	{
		using var stream = file.CreateWriteStream(FileMode.Create);
		using var writer = new StreamWriter(stream);
		writer.Write(text);
	}
	
	/// <summary>
	/// Line breaks are removed, and an empty file gives an empty array.
	/// </summary>
	public static string[] ReadAllLines(this IFileInfo file)
    {
        using var stream = file.CreateReadStream();
        using var streamReader = new StreamReader(stream);
        var lines = new List<string>();
        while (true)
        {
            var line = streamReader.ReadLine();
            if (line == null)
            {
                break;
            }

            lines.Add(line);
        }

        return lines.ToArray();
    }
}
