/*
 * Counts the event texts still in the waiting state and notes whether any of them carries a
 * deadline, giving the numbers the phone badge shows.
 */
namespace EventList.Core;

/// <summary>
/// What the event badge on the phone shows: how many event texts are still waiting to be
/// accepted, and whether any of them has a countdown.
/// </summary>
public sealed record PhoneBadge
{
    /// <summary>The state of an event text that has not been accepted yet.</summary>
    public const string WaitingState = "pending";

    /// <summary>The badge for no waiting text at all: zero with no countdown.</summary>
    public static readonly PhoneBadge None = new(0, false);

    /// <summary>How many event texts are waiting to be accepted.</summary>
    public int Waiting { get; }

    /// <summary>Whether any of the waiting texts has a countdown.</summary>
    public bool HasTimeLimit { get; }

    /// <summary>
    /// Private, so badges come only from Of or None, and a zero count is always None.
    /// </summary>
    private PhoneBadge(int waiting, bool hasTimeLimit) =>
        (Waiting, HasTimeLimit) = (waiting, hasTimeLimit);

    /// <summary>
    /// The badge the given event texts give: the waiting ones counted, timed when any of them has
    /// a deadline, and <see cref="None"/> when none is waiting.
    /// </summary>
    public static PhoneBadge Of(IEnumerable<EventText> texts)
    {
        int waiting = 0;
        bool isTimed = false;
        foreach (EventText text in texts)
        {
            // The state must equal 'pending' exactly, compared case-sensitively; any other state
            // is not counted.
            if (text.State is not WaitingState)
                continue;

            waiting++;
            // Example: pending with deadline 0, pending with 5400 and accepted with 900 give
            // Waiting 2 and timed; the accepted text's deadline is ignored.
            isTimed |= text.DeadlineGameSeconds > 0;
        }

        return waiting is 0 ? None : new PhoneBadge(waiting, isTimed);
    }
}
