/*
 * Holds the list's height and ordering flags as an immutable value; From is the only way to build
 * one, so the height always lies between LowestMaxHeight and HighestMaxHeight. As a record, two
 * instances with equal values compare equal, which is what lets CheckCall keep its cached string.
 * Describe turns the values into a log phrase, and its order text stops at the first flag that is
 * off, because the flags after it then change nothing.
 */
namespace EventList.Core;

/// <summary>
/// The rules for the events list, as the player's settings give them, with a
/// height out of range brought back into range.
/// </summary>
public sealed record ListSettings
{
    /// <summary>The events list is held to this height when nothing asks for more, in HUD pixels.</summary>
    public const int DefaultMaxHeight = 136;
    /// <summary>Smallest height the events list may be held to, in HUD pixels.</summary>
    public const int LowestMaxHeight = 60;
    /// <summary>Tallest height the events list may be held to, in HUD pixels.</summary>
    public const int HighestMaxHeight = 600;

    /// <summary>Largest height the events list may grow to before the rest of it scrolls, in HUD pixels.</summary>
    public int MaxHeight { get; }

    /// <summary>Whether important events are moved to the top of the list, emergencies and the zombie wave ahead of the rest.</summary>
    public bool IsImportantOnTop { get; }

    /// <summary>Whether events with a running countdown count as important and so move up just below an emergency; without ImportantOnTop nothing moves.</summary>
    public bool IsCountdownOnTop { get; }

    /// <summary>Whether the countdowns sit at the top shortest one first rather than in the game's order; without ImportantOnTop and IsCountdownOnTop nothing moves.</summary>
    public bool IsCountdownSoonestFirst { get; }

    /// <summary>
    /// Private, so every instance goes through From and its clamp: a request of 0 or -5 becomes
    /// 136, 30 becomes 60, 1000 becomes 600, and 200 stays 200.
    /// </summary>
    private ListSettings(
        int maxHeight, bool isImportantOnTop, bool isCountdownOnTop, bool isCountdownSoonestFirst) =>
        (MaxHeight, IsImportantOnTop, IsCountdownOnTop, IsCountdownSoonestFirst) =
        (maxHeight, isImportantOnTop, isCountdownOnTop, isCountdownSoonestFirst);

    /// <summary>The rules the player's settings ask for, with the requested height clamped.</summary>
    public static ListSettings From(
        int requestedMaxHeight, bool isImportantOnTop, bool isCountdownOnTop, bool isCountdownSoonestFirst) =>
        new(ClampMaxHeight(requestedMaxHeight), isImportantOnTop, isCountdownOnTop, isCountdownSoonestFirst);

    /// <summary>The events list height the settings give, DefaultMaxHeight for 0 or less and
    /// Lowest/HighestMaxHeight for any beyond.</summary>
    public static int ClampMaxHeight(int requested) =>
        requested <= 0 ? DefaultMaxHeight : Math.Clamp(requested, LowestMaxHeight, HighestMaxHeight);

    /// <summary>The settings in words for the log.</summary>
    public string Describe() => $"list at most {MaxHeight}px tall, {DescribeOrder()}";

    /// <summary>What is pinned where, for the log.</summary>
    private string DescribeOrder() =>
        !IsImportantOnTop ? "game's order kept" :
        !IsCountdownOnTop ? "emergencies on top, countdowns in the game's order" :
        !IsCountdownSoonestFirst ? "emergencies then countdowns on top, countdowns among themselves in the game's order" :
        "emergencies then countdowns on top, countdowns soonest first";
}
