/*
 * Writes each log entry to a TextWriter that it shares with other instances, as one formatted line
 * followed by the exception text, if any. The creator passes in the lock object, and the lock
 * makes concurrent writes from different threads land as whole entries. Every level reports as
 * enabled, so this class does no filtering of its own.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.PluginBase.Logging;

public class FileLogger : ILogger
{
	private string _name;

	private IExternalScopeProvider? _scopeProvider;

	private TextWriter _writer;

	private object _lockObject;

	public FileLogger(string name, IExternalScopeProvider? scopeProvider, TextWriter writer, object lockObject)
	{
		_name = name;
		_scopeProvider = scopeProvider;
		_writer = writer;
		_lockObject = lockObject;
	}

	public void Log<TState>(LogLevel logLevel,
		EventId eventId,
		TState state,
		Exception? exception,
		Func<TState, Exception?, string> formatter)
	{
		var timestamp = DateTimeOffset.Now;
		var threadName = GetCurrentThreadName();

		var message = formatter(state, exception);

		// Produces lines such as "<round-trip timestamp> [7] warn: Sync[42] text", where 7 is the
		// thread name or id and 42 is the event id.
		var text = $"{timestamp:O} [{threadName}] {GetLogLevelString(logLevel)}: {_name}[{eventId}] {message}";

		if (exception is not null)
		{
			text = $"{text}{Environment.NewLine}{exception}";
		}

		// The lock is taken only around the write, so formatting runs outside it.
		lock (_lockObject)
		{
			_writer.WriteLine(text);
		}
	}

	/// <summary>
	/// No level is ever filtered out here.
	/// </summary>
	public bool IsEnabled(LogLevel logLevel) => true;

	/// <summary>
	/// When no provider is set this returns null. Log never reads the scope provider, so scopes do
	/// not appear in the written lines.
	/// </summary>
	public IDisposable? BeginScope<TState>(TState state) where TState : notnull => _scopeProvider?.Push(state);

	private string GetCurrentThreadName()
	{
		var thread = System.Threading.Thread.CurrentThread;

		// An unnamed thread falls back to its managed id, for example "7".
		return thread.Name ?? thread.ManagedThreadId.ToString();
	}

	private static string GetLogLevelString(LogLevel logLevel)
	{
		// LogLevel.None, and any value outside the six named levels, throw
		// ArgumentOutOfRangeException.
		return logLevel switch
		{
			LogLevel.Trace => "trce",
			LogLevel.Debug => "dbug",
			LogLevel.Information => "info",
			LogLevel.Warning => "warn",
			LogLevel.Error => "fail",
			LogLevel.Critical => "crit",
			_ => throw new ArgumentOutOfRangeException(nameof(logLevel))
		};
	}
}
