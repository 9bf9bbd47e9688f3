/*
 * The plugin's start as BepInEx makes it: Load on a fresh BepInEx folder, Enabled off, and settings
 * changed while the game runs, with and without the companion toolkit.
 */
using BepInEx;
using EventList.Adapters;
using EventList.Example;
using Xunit;

// The plugin, BepInEx and the game keep their state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EventList.Tests;

public sealed class PluginTests
{
    /// <summary>Points BepInEx at a new game folder, with the plugin's .cfg holding <paramref name="config"/> if given.</summary>
    internal static string NewGame(string? config = null)
    {
        string game = Directory.CreateTempSubdirectory("event-list-").FullName;
        Paths.BepInExRootPath = Path.Combine(game, "BepInEx");
        Directory.CreateDirectory(Paths.ConfigPath);
        if (config is not null) WriteConfig(config);
        return game;
    }

    /// <summary>Writes lines under [EventList] as the plugin's whole .cfg file.</summary>
    internal static void WriteConfig(string lines) => File.WriteAllText(ConfigFilePath, "[EventList]\n" + lines + "\n");

    private static string ConfigFilePath => Path.Combine(Paths.ConfigPath, "com.dev.survivallog.eventlist.cfg");

    private static string LogPath => Path.Combine(Paths.BepInExRootPath, "event-list.log");

    internal static string ReadLog() => File.ReadAllText(LogPath);

    private static Plugin Load(bool isToolkitInstalled)
    {
        Host.RegisterToolkit(isToolkitInstalled);
        Plugin plugin = new();
        plugin.Load();
        return plugin;
    }

    [Fact]
    public void Load_WritesTheSixSettings_LogsItsStart_AndAddsTheTicker()
    {
        NewGame();

        Plugin plugin = Load(isToolkitInstalled: false);

        string config = File.ReadAllText(ConfigFilePath);
        Assert.StartsWith("[EventList]", config);
        foreach (string setting in new[] { "Enabled = true", "MaxHeight = 136", "ImportantOnTop = true", "CountdownOnTop = true", "CountdownSoonestFirst = true", "PhoneEventBadge = true" })
            Assert.Contains("\n" + setting + "\n", config);
        Assert.Contains("===== Event List 0.4.2 started\n", ReadLog().ReplaceLineEndings("\n"));
        Assert.IsType<ListTicker>(Assert.Single(plugin.Components));
    }

    [Fact]
    public void Load_WithEnabledOff_LeavesOnlyTheOffLine_AndNoTicker()
    {
        NewGame("Enabled = false");

        Plugin plugin = Load(isToolkitInstalled: false);

        Assert.Contains("started: off", Assert.Single(File.ReadAllLines(LogPath)));
        Assert.Empty(plugin.Components);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ChangedSetting_IsAppliedAgain_OnlyWithTheToolkit(bool isToolkitInstalled)
    {
        NewGame("MaxHeight = 30");
        Plugin plugin = Load(isToolkitInstalled);
        Assert.Contains("list at most 60px tall", ReadLog());

        WriteConfig("MaxHeight = 250\nImportantOnTop = false");
        plugin.Config.Reload();

        Assert.Equal(isToolkitInstalled, ReadLog().Contains("list at most 250px tall, game's order kept"));
    }
}
