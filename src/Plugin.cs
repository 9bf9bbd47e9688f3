/*
 * Reads the mod's settings from the BepInEx config at load. When the list is enabled, it builds
 * the page controller from the current rules and badge source, hooks setting changes so they are
 * applied again, and starts the ticker component that drives the page. With Enabled off it only
 * logs and returns, so nothing else is created. Enabled is read once, while the other settings are
 * kept as config entries so their values can be read again whenever they change.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using EventList.Adapters;
using EventList.Core;

namespace EventList;

/// <summary>
/// Binds the settings and starts the events list and the phone badge.
/// </summary>
[BepInPlugin(Guid, "Event List", Version)]
[BepInDependency(OptionalLive.ToolkitGuid, BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BasePlugin
{
    /// <summary>The plugin id BepInEx was given for this mod.</summary>
    private const string Guid = "com.dev.survivallog.eventlist";
    /// <summary>The version named next to the mod, in BepInEx and in the log.</summary>
    private const string Version = "0.4.2";

    /// <summary>Keep the events list readable: cap its height and scroll the rest.</summary>
    public override void Load()
    {
        // This is only a log line; loading goes on the same way either way.
        if (!OptionalLive.IsToolkitInstalled)
            Log.LogInfo(OptionalLive.MissingNote);

        // Read once through Value, unlike the entries below, because turning the list on or off
        // applies only at the next start.
        bool isListOn = Config.Bind(
            "EventList", "Enabled", true,
            new ConfigDescription(
                "Keep the events list on the left of the screen at a fixed height and scroll the rest. "
                + "Off: the mod does nothing, so the list stays as the game draws it and the phone gets "
                + "no event badge. Takes effect at the next game start.\n"
                + "把屏幕左侧的事件列表固定在一定高度，其余内容滚动查看。"
                + "关闭后本模组不做任何改动：列表保持游戏原样，手机上也没有事件角标。下次启动游戏时生效。",
                tags: ["ModManager.Restart"])).Value;

        // Kept as an entry rather than a value so Current can read it again; an out of range
        // number is accepted here and clamped later by ListSettings.From, so 0 gives 136.
        ConfigEntry<int> maxHeight = Config.Bind(
            "EventList", "MaxHeight", ListSettings.DefaultMaxHeight,
            new ConfigDescription(
                $"Tallest the events list may grow, in HUD pixels, before the rest scrolls. From "
                + $"{ListSettings.LowestMaxHeight} to {ListSettings.HighestMaxHeight}; 0 or less uses "
                + $"the default, {ListSettings.DefaultMaxHeight}, "
                + $"which fits both group headers and four rows.\n"
                + $"事件列表最多能长到多高（界面像素），超出部分滚动查看。"
                + $"范围 {ListSettings.LowestMaxHeight} 到 {ListSettings.HighestMaxHeight}；填 0 或更小则使用默认值 {ListSettings.DefaultMaxHeight}，"
                + $"正好放下「主线」「事件」两个分组标题和四行。",
                tags: ["ModManager.ShowWhen=Enabled"]));

        ConfigEntry<bool> isImportantOnTop = Config.Bind(
            "EventList", "ImportantOnTop", true,
            new ConfigDescription(
                "Move important events to the top of the list: emergencies and the zombie wave first, "
                + "then events with a running countdown. Off: the list keeps the game's order.\n"
                + "把重要事件移到列表顶部：危机和尸潮排在最前，其次是正在倒计时的事件。"
                + "关闭后列表保持游戏原有顺序。",
                tags: ["ModManager.ShowWhen=Enabled"]));

        // Only weighed when ImportantOnTop is on, but ListSettings keeps it anyway, and the page
        // receives every flag as given.
        ConfigEntry<bool> isCountdownOnTop = Config.Bind(
            "EventList", "CountdownOnTop", true,
            new ConfigDescription(
                "Count events with a running countdown as important, so they move up just below "
                + "emergencies; off, only emergencies move up. Works only while ImportantOnTop is on.\n"
                + "把正在倒计时的事件也算作重要事件，排在危机下方；关闭后只有危机会移到顶部。"
                + "仅在 ImportantOnTop 开启时生效。",
                tags: ["ModManager.ShowWhen=Enabled"]));

        ConfigEntry<bool> isCountdownSoonestFirst = Config.Bind(
            "EventList", "CountdownSoonestFirst", true,
            new ConfigDescription(
                "Sort the countdowns at the top by time left, the one about to run out first; off, "
                + "they keep the game's order. Works only while ImportantOnTop and CountdownOnTop are on.\n"
                + "顶部的倒计时事件按剩余时间排序，最快结束的排在最前；关闭后保持游戏原有顺序。"
                + "仅在 ImportantOnTop 和 CountdownOnTop 都开启时生效。",
                tags: ["ModManager.ShowWhen=Enabled;ImportantOnTop;CountdownOnTop"]));

        ConfigEntry<bool> isPhoneBadgeOn = Config.Bind(
            "EventList", "PhoneEventBadge", true,
            new ConfigDescription(
                "Show a second badge on the phone button and on the messages app, counting event texts "
                + "you have not accepted yet; it turns orange with an hourglass when one of them has a "
                + "countdown. Works only while Enabled is on.\n"
                + "在手机按钮和手机里的「短信」上多显示一个角标，统计还没接取的事件短信；"
                + "其中有带倒计时的事件时，角标变成橙色并显示沙漏。仅在 Enabled 开启时生效。",
                tags: ["ModManager.ShowWhen=Enabled"]));

        // The log is built before the Enabled check so that a disabled start still leaves a line
        // in the file.
        ListLog log = new(Log, Path.Combine(Paths.BepInExRootPath, "event-list.log"));

        // Returning here, before PhoneTexts, the page and the ticker exist, is what leaves the
        // game's list untouched.
        if (isListOn is false)
        {
            log.Write($"===== Event List {Version} started: off, EventList/Enabled is false; "
                + "the list is left as the game draws it");
            return;
        }

        // One PhoneTexts is shared by every badge source built later, so switching the badge off
        // and on again reuses it.
        PhoneTexts phoneTexts = new(log.Write);

        // The page starts with the values from load; the badge is passed as a function, so it is
        // read whenever it is needed rather than fixed now.
        ListPage page = new(
            Current(maxHeight, isImportantOnTop, isCountdownOnTop, isCountdownSoonestFirst),
            BadgeSource(isPhoneBadgeOn.Value, phoneTexts), log.Write);

        log.Write($"===== Event List {Version} started");

        // Apply is declared below as a local function that captures the entries, the page and
        // phoneTexts, so each call reads every value again.
        OptionalLive.Watch(
            Apply,
            new ConfigEntryBase[] { maxHeight, isImportantOnTop, isCountdownOnTop, isCountdownSoonestFirst, isPhoneBadgeOn });

        void Apply()
        {
            ListSettings settings = Current(maxHeight, isImportantOnTop, isCountdownOnTop, isCountdownSoonestFirst);
            // The badge source is rebuilt too, so switching PhoneEventBadge swaps between reading
            // the texts and the constant None.
            page.Use(settings, BadgeSource(isPhoneBadgeOn.Value, phoneTexts));
            log.Write(settings.Describe()
                + $", {(isPhoneBadgeOn.Value ? "event badge on the phone" : "no event badge")}");
        }

        // The ticker takes its log and its page from static fields, so they are set before the
        // component is added.
        ListTicker.Log = log.Write;
        ListTicker.Page = page;
        AddComponent<ListTicker>();
    }

    /// <summary>The rules the config asks for right now.</summary>
    private static ListSettings Current(
        ConfigEntry<int> maxHeight, ConfigEntry<bool> isImportantOnTop,
        ConfigEntry<bool> isCountdownOnTop, ConfigEntry<bool> isCountdownSoonestFirst) =>
        ListSettings.From(maxHeight.Value, isImportantOnTop.Value, isCountdownOnTop.Value, isCountdownSoonestFirst.Value);

    /// <summary>Where the phone badge takes its numbers from for the values the config now has.</summary>
    private static Func<PhoneBadge> BadgeSource(bool isPhoneBadgeOn, PhoneTexts phoneTexts) =>
        isPhoneBadgeOn ? phoneTexts.Read : () => PhoneBadge.None;
}
