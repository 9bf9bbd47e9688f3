/*
 * Sends each message to the plugin's BepInEx log and appends a timestamped copy to a separate
 * file. The file is opened on first use, kept open between writes and reopened after any failed
 * write, and neither destination ever throws back to the caller.
 */
using System.IO;
using BepInEx.Logging;

namespace EventList.Adapters;

/// <summary>
/// Writes lines to the BepInEx log and also appends them to a UTF-8 file of its own.
/// </summary>
internal sealed class ListLog
{
    private readonly ManualLogSource _bepinex;
    private readonly string _path;
    /// <summary>
    /// Guards _file, so two Write calls cannot open it or write to it at the same time.
    /// </summary>
    private readonly object _gate = new();
    private StreamWriter? _file;

    /// <param name="bepinex">The plugin's BepInEx log.</param>
    /// <param name="path">The file to append to, as a full path.</param>
    public ListLog(ManualLogSource bepinex, string path)
    {
        _bepinex = bepinex;
        _path = path;
    }

    /// <summary>
    /// Logs one line and appends it, timestamped, to the file. The
    /// timestamp keeps one game's lines set apart from the next.
    /// </summary>
    public void Write(string message)
    {
        // A failing BepInEx log is ignored, so the file copy is still written.
        try { _bepinex.LogInfo(message); } catch (Exception) { }

        lock (_gate) AppendToFile($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}");
    }

    /// <summary>Appends one line, opening the file on first use; a failed write closes it so the next line opens it again.</summary>
    private void AppendToFile(string line)
    {
        try
        {
            _file ??= OpenFile();
            _file.WriteLine(line);
        }
        catch (Exception)
        {
            // Dropping the writer means the next line tries a fresh open instead of reusing a
            // broken stream; the line that failed is lost.
            CloseFile();
        }
    }

    /// <summary>The file opened for appending, shared so it can be read while the game runs.</summary>
    private StreamWriter OpenFile() =>
        new(new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };

    /// <summary>Closes the file, if open.</summary>
    private void CloseFile()
    {
        try { _file?.Dispose(); } catch (Exception) { }
        _file = null;
    }
}
