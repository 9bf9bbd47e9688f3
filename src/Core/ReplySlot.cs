/*
 * Holds one reply for the latest request, using a lock and atomic operations so that Open, Offer and
 * Take may run on different threads.
 */
using System.Threading;

namespace EventList.Core;

/// <summary>
/// The one answer slot a poll reads from, which only the answer of the latest request may
/// fill: <c>Open</c> arms a new request and the answers of the requests before it stop meaning
/// anything, a late one included.
/// </summary>
public sealed class ReplySlot
{
    private readonly object _gate = new();
    private int _current;
    private string? _reply;

    /// <summary>
    /// The number of a new request, arming it and dropping an answer that was read but not taken.
    /// </summary>
    public int Open()
    {
        // Example: after Open returns 2, Offer(1, "ok") is dropped and Take still gives null.
        // The lock keeps an old answer's check and store from falling on either side of this step.
        lock (_gate)
        {
            int call = Interlocked.Increment(ref _current);
            // Clearing after the increment drops any reply that the old request left behind.
            Interlocked.Exchange(ref _reply, null);
            return call;
        }
    }

    /// <summary>
    /// An answer to the request it carries; answers to older requests are dropped.
    /// </summary>
    public void Offer(int call, string? reply)
    {
        lock (_gate)
        {
            if (call == Volatile.Read(ref _current))
                Interlocked.Exchange(ref _reply, reply);
        }
    }

    /// <summary>
    /// The current request's answer, at most one time, and <c>null</c> while none has come.
    /// </summary>
    public string? Take() => Interlocked.Exchange(ref _reply, null);
}
