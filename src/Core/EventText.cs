namespace EventList.Core;

/// <summary>
/// An event text the mod reads off the game: the text's state and the countdown it shows.
/// </summary>
/// <param name="State">The text's state as read.</param>
/// <param name="DeadlineGameSeconds">The game time, in seconds, the countdown runs out at:
/// 0 when the text shows none.</param>
public readonly record struct EventText(string State, long DeadlineGameSeconds);
