/*
 * Stand-in for the Unity engine: a behaviour whose Update the host calls every frame, and the
 * game's unscaled clock, which the host sets.
 */
using System.Reflection;

namespace UnityEngine;

/// <summary>A component that the engine updates every frame.</summary>
public abstract class MonoBehaviour
{
    /// <summary>The constructor IL2CPP-injected types call with their native object.</summary>
    protected MonoBehaviour(nint pointer)
    {
    }

    /// <summary>Calls the behaviour's Update, private or not, as the engine does each frame.</summary>
    public void CallUpdate() =>
        GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
}

/// <summary>The engine's clocks.</summary>
public static class Time
{
    /// <summary>Seconds since the game started, not slowed by pausing.</summary>
    public static float unscaledTime { get; set; }
}
