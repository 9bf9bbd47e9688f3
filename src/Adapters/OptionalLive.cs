/*
 * Binds settings to the companion toolkit's live watching when that plugin is loaded, so the apply
 * action reruns on each change. Otherwise the action runs once. The toolkit is only touched
 * through one non-inlined method, so a missing or older toolkit surfaces as a catchable load error
 * instead of breaking this class.
 */
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;

namespace EventList.Adapters;

/// <summary>Applies settings live through Toolkit when it is installed, once otherwise.</summary>
internal static class OptionalLive
{
    /// <summary>Whether Toolkit is loaded.</summary>
    public static bool IsToolkitInstalled => IL2CPPChainloader.Instance.Plugins.ContainsKey(ToolkitGuid);

    /// <summary>Apply <paramref name="apply"/> with the entry's current value.</summary>
    public static void Watch<T>(ConfigEntry<T> entry, Action<T> apply) => Watch(() => apply(entry.Value), entry);

    /// <summary>Apply <paramref name="apply"/> now and again on the entries' next changes through Toolkit; apply once when Toolkit is missing or too old.</summary>
    public static void Watch(Action apply, params ConfigEntryBase[] entries)
    {
        // The installed check comes first, so the toolkit's types are never resolved when the
        // plugin is absent.
        if (IsToolkitInstalled && TryWatchWithToolkit(apply, entries)) return;
        ApplyOnce(apply);
    }

    private static bool TryWatchWithToolkit(Action apply, ConfigEntryBase[] entries)
    {
        try
        {
            WatchWithToolkit(apply, entries);
            return true;
        }
        catch (Exception error) when (error is TypeLoadException or MissingMethodException or FileNotFoundException or FileLoadException)
        {
            Log.Value.LogWarning("Exiled's Toolkit is older than 0.4.0, so settings are read once at start: " + error.Message);
            return false;
        }
    }

    /// <summary>
    /// Keeping the toolkit call in its own non-inlined method delays resolving its types until this
    /// method is entered, which lets the caller catch the load failure.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void WatchWithToolkit(Action apply, ConfigEntryBase[] entries) => ExiledToolkit.LiveSettings.Watch(apply, entries);

    /// <summary>
    /// Without the toolkit, a failing apply is logged and swallowed, so startup continues.
    /// </summary>
    private static void ApplyOnce(Action apply)
    {
        try
        {
            apply();
        }
        catch (Exception error)
        {
            Log.Value.LogError("could not apply a setting: " + error);
        }
    }

    /// <summary>
    /// The log source is created on first use, only when something must be logged.
    /// </summary>
    private static readonly Lazy<ManualLogSource> Log = new(() => Logger.CreateLogSource(typeof(OptionalLive).Assembly.GetName().Name ?? "Settings"));

    /// <summary>Toolkit's GUID, written out so that this mod loads without it.</summary>
    public const string ToolkitGuid = "com.dev.survivallog.exiledtoolkit";

    /// <summary>A note for when Toolkit is not installed.</summary>
    public const string MissingNote = "Exiled's Toolkit is not installed, so settings are read once at start. Install Toolkit 0.4.0 or newer to change settings in game without a restart.";
}
