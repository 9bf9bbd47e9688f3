/*
 * Stand-in for BepInEx's logging: named log sources whose lines go to the console, as the loader's
 * console window shows them.
 */
namespace BepInEx.Logging;

/// <summary>A named source of log lines.</summary>
public sealed class ManualLogSource(string sourceName)
{
    /// <summary>Logs an informational line.</summary>
    public void LogInfo(object data) => Write("Info", data);

    /// <summary>Logs a warning.</summary>
    public void LogWarning(object data) => Write("Warning", data);

    /// <summary>Logs an error.</summary>
    public void LogError(object data) => Write("Error", data);

    private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
}

/// <summary>Makes log sources.</summary>
public static class Logger
{
    /// <summary>A new log source under the given name.</summary>
    public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
}
