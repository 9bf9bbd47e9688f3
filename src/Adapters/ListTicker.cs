/*
 * A Unity behaviour that calls the shared list page's Tick every frame with unscaled time, so
 * pausing or slowing the game does not stall it.
 */
using UnityEngine;
using EventList.Core;

namespace EventList.Adapters;

/// <summary>Steps the list page every frame on the game's unscaled time.</summary>
public sealed class ListTicker(nint pointer) : MonoBehaviour(pointer)
{
    /// <summary>
    /// Update does nothing until this is set.
    /// </summary>
    internal static ListPage? Page;
    internal static Action<string> Log = _ => { };

    /// <summary>Stop logging this many distinct failures so unexpected state cannot flood the log.</summary>
    private const int MostFailuresLogged = 20;

    private static readonly HashSet<string> ReportedFailures = [];

    private void Update()
    {
        if (Page == null) return;
        try
        {
            Page.Tick(Time.unscaledTime);
        }
        catch (Exception error)
        {
            // The count is checked first, so once twenty distinct type-and-message keys are
            // stored, nothing more is logged or kept.
            if (ReportedFailures.Count < MostFailuresLogged && ReportedFailures.Add(error.GetType().Name + ": " + error.Message)) Log("events list step failed (each failure logged once): " + error);
        }
    }
}
