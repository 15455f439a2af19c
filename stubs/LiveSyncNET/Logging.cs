// Stand-in for the renderer SDK (LiveSyncNET): the engine's log output and the producer's logger interface.
namespace LiveSyncNET;

public enum LoggerLevel
{
    ASSERT,
    ERROR,
    WARNING,
    INFO,
    DEBUG,
    VERBOSE
}

/// <summary>Engine log: messages at or above Level go to ConsoleHandler.</summary>
public static class Logger
{
    public static Action<string, LoggerLevel>? ConsoleHandler { get; set; }

    public static LoggerLevel Level { get; set; } = LoggerLevel.INFO;

    internal static void Write(LoggerLevel level, string message)
    {
        if (level <= Level)
        {
            ConsoleHandler?.Invoke(message, level);
        }
    }
}

public interface ILiveSyncLogger
{
    enum LevelEnum
    {
        Trace,
        Debug,
        Info,
        Warning,
        Error,
        Assert,
        Always
    }

    void Log(LevelEnum level, string message);
}
