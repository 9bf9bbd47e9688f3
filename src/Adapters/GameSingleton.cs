/*
 * Reaches one of the game's singletons only when it already exists: the creation flag is checked
 * before Instance is read, so a caller gets null rather than a newly built object.
 */
using GameCore.HotUpdate;

namespace EventList.Adapters;

/// <summary>
/// Looking up one of the game's singletons without creating it by accident.
/// </summary>
internal static class GameSingleton
{
    /// <summary>
    /// The running object, or <c>null</c> when it has not been created yet.
    /// Reading <c>Instance</c> of a <see cref="BaseSingleton{T}"/> that is not
    /// created yet creates it as a side effect, which is not a check.
    /// </summary>
    public static T? Existing<T>() where T : BaseSingleton<T>, new()
    {
        return BaseSingleton<T>.IsInstanceCreated ? BaseSingleton<T>.Instance : null;
    }
}
