/*
 * Plays the host's part around the plugin, as BepInEx and Unity do in the game: points BepInEx at
 * the game folder, counts the companion toolkit as installed when asked, creates the game's phone
 * and web UI singletons, creates the plugin from its [BepInPlugin] class and calls Load, then runs
 * frames that call Update on each component the plugin added.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using UnityEngine;
using Vuplex.WebView;

namespace EventList.Example;

/// <summary>The game and its mod loader around one loaded plugin.</summary>
public sealed class Host : IAsyncDisposable
{
    /// <summary>The companion toolkit's GUID, as its plugin would register it.</summary>
    public const string ToolkitGuid = "com.dev.survivallog.exiledtoolkit";

    /// <summary>About sixty frames a second.</summary>
    private const int FrameMilliseconds = 16;

    private readonly Stopwatch _clock = Stopwatch.StartNew();

    private Host(BasePlugin plugin, ChromiumWebView webView) => (Plugin, WebView) = (plugin, webView);

    /// <summary>The loaded plugin.</summary>
    public BasePlugin Plugin { get; }

    /// <summary>The web view the game's UI runs in.</summary>
    public ChromiumWebView WebView { get; }

    /// <summary>The game started from <paramref name="gameFolder"/> with the plugin loaded.</summary>
    public static async Task<Host> Start(string gameFolder, bool isToolkitInstalled)
    {
        Paths.BepInExRootPath = Path.Combine(Path.GetFullPath(gameFolder), "BepInEx");
        Directory.CreateDirectory(Paths.BepInExRootPath);
        RegisterToolkit(isToolkitInstalled);

        string phonePath = Path.Combine(gameFolder, "phone.json");
        PhoneFile phone = File.Exists(phonePath)
            ? JsonSerializer.Deserialize<PhoneFile>(File.ReadAllText(phonePath), new JsonSerializerOptions(JsonSerializerDefaults.Web))!
            : new();
        BattleLogicWorld world = BattleLogicWorld.Instance;
        world._PhoneSMSManager = new() { IsLocked = phone.IsLocked, _conversations = phone.Conversations };
        world._StrangerSupportManager = new();
        world._StrangerSupportManager.LostContacts.UnionWith(phone.LostContacts);

        ChromiumWebView webView = await ChromiumWebView.Open(Path.Combine(AppContext.BaseDirectory, "webui", "index.html"));
        ReduxUISystem.Instance.GetWebUILayer().canvasWebViewPrefab = new() { WebView = webView };

        Type pluginType = typeof(Plugin).Assembly.GetTypes().Single(type => type.GetCustomAttribute<BepInPlugin>() is not null);
        BasePlugin plugin = (BasePlugin)Activator.CreateInstance(pluginType)!;
        plugin.Load();
        return new(plugin, webView);
    }

    /// <summary>Lists the companion toolkit among the loaded plugins, as the loader does when it is installed, or takes it off.</summary>
    public static void RegisterToolkit(bool isInstalled)
    {
        if (isInstalled) IL2CPPChainloader.Instance.Plugins[ToolkitGuid] = new(ToolkitGuid, "Exiled's Toolkit", "0.4.0");
        else IL2CPPChainloader.Instance.Plugins.Remove(ToolkitGuid);
    }

    /// <summary>Runs frames for <paramref name="seconds"/>, with the game's clock at the seconds since start.</summary>
    public void RunFrames(double seconds)
    {
        TimeSpan end = _clock.Elapsed + TimeSpan.FromSeconds(seconds);
        while (_clock.Elapsed < end)
        {
            Time.unscaledTime = (float)_clock.Elapsed.TotalSeconds;
            foreach (MonoBehaviour component in Plugin.Components) component.CallUpdate();
            Thread.Sleep(FrameMilliseconds);
        }
    }

    /// <summary>Closes the game's web view.</summary>
    public ValueTask DisposeAsync() => WebView.DisposeAsync();

    /// <summary>phone.json: the phone's lock, its conversations and the contacts marked lost.</summary>
    private sealed class PhoneFile
    {
        public bool IsLocked { get; init; }

        public List<PhoneConversation> Conversations { get; init; } = new();

        public List<int> LostContacts { get; init; } = new();
    }
}
