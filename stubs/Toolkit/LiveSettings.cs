/*
 * Stand-in for the companion toolkit's live settings. The toolkit's in-game settings menu is stood
 * in for by the .cfg file: while entries are watched, an edit saved to their file is reloaded into
 * them, and each entry that changed applies again.
 */
using BepInEx.Configuration;

namespace ExiledToolkit;

/// <summary>Applies settings now and again whenever one of them changes in game.</summary>
public static class LiveSettings
{
    /// <summary>Kept so the watchers live as long as the game.</summary>
    private static readonly List<FileSystemWatcher> Watchers = new();

    /// <summary>Runs <paramref name="apply"/> now and on each change of one of the entries.</summary>
    public static void Watch(Action apply, params ConfigEntryBase[] entries)
    {
        foreach (ConfigEntryBase entry in entries) entry.SettingChanged += (_, _) => apply();
        apply();
        foreach (ConfigFile file in entries.Select(entry => entry.ConfigFile).Distinct())
            lock (Watchers) Watchers.Add(WatchFile(file));
    }

    private static FileSystemWatcher WatchFile(ConfigFile file)
    {
        FileSystemWatcher watcher = new(Path.GetDirectoryName(file.ConfigFilePath)!, Path.GetFileName(file.ConfigFilePath));
        FileSystemEventHandler reload = (_, _) =>
        {
            // A file caught halfway through a save is read again on the next change event.
            try { file.Reload(); } catch (IOException) { }
        };
        watcher.Changed += reload;
        watcher.Created += reload;
        watcher.Renamed += (sender, args) => reload(sender, args);
        watcher.EnableRaisingEvents = true;
        return watcher;
    }
}
