/*
 * Creates one new log file per provider and hands out one FileLogger per category. All the loggers
 * write through the same auto-flushing StreamWriter and share one lock object. The file goes in a
 * subfolder of the user temp directory, and its name is built from the configured prefix, the
 * local start time and the process id. Disposing the provider closes the writer that every logger
 * it created is using.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using ElraLor.Abstractions.Files;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.PluginBase.Logging;

public class FileLoggerProvider : ILoggerProvider, ISupportExternalScope
{
	private IExternalScopeProvider? _scopeProvider = null;
	private readonly StreamWriter _file;
	private readonly ConcurrentDictionary<string, FileLogger> _loggers = new();
	private readonly object _lockObject = new();

	public FileLoggerProvider(IFileProvider fileProvider, LogFileConfiguration configuration)
	{
		// If the user TEMP variable is unset, the empty string makes the path relative to the
		// current directory.
		var folderPath = Path.Combine(TempPath.GetRealTempPath() ?? "", "Act-3D", configuration.Path);
		var pid = Process.GetCurrentProcess().Id;

		// For example, prefix "plugin", a start at 14:05:09 and process id 1234 give
		// "plugin_<date>_14-05-09_1234.log". The process id keeps two processes started in the
		// same second apart.
		var fileName = $"{configuration.FilePrefix}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}_{pid}.log";

		fileProvider.GetDirectoryContents(folderPath)
			.Create();
		
		var logFileInfo = fileProvider.GetFileInfo(Path.Combine(folderPath, fileName));

		// CreateNew throws if a file with this name already exists.
		_file = new StreamWriter(logFileInfo.CreateWriteStream(FileMode.CreateNew));
		_file.AutoFlush = true;
	}

	public void Dispose()
	{
		_file.Close();
	}

	public ILogger CreateLogger(string categoryName)
	{
		// Loggers are cached by category name. Each one captures the scope provider current at
		// creation, so loggers created before SetScopeProvider keep null.
		return _loggers.GetOrAdd(categoryName, name => new FileLogger(name, _scopeProvider, _file, _lockObject));
	}

	public void SetScopeProvider(IExternalScopeProvider scopeProvider)
	{
		_scopeProvider = scopeProvider;
	}
}
