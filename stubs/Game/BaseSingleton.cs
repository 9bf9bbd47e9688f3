/*
 * Stand-in for the game's singleton base class (GameCore.HotUpdate): reading Instance creates the
 * object the first time, so IsInstanceCreated is the only look that changes nothing.
 */
namespace GameCore.HotUpdate;

/// <summary>One object of type <typeparamref name="T"/> for the whole game.</summary>
public abstract class BaseSingleton<T> where T : BaseSingleton<T>, new()
{
    private static T? _instance;

    /// <summary>Whether Instance has been read yet.</summary>
    public static bool IsInstanceCreated => _instance is not null;

    /// <summary>The object, created on first read.</summary>
    public static T Instance => _instance ??= new();
}
