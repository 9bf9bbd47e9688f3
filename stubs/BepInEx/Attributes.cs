/*
 * Stand-in for BepInEx, the mod loader: the attributes that name a plugin and its dependencies, and
 * Paths, the folders the loader keeps its files in. The host sets the root folder.
 */
namespace BepInEx;

/// <summary>Names a plugin class: its GUID, its display name and its version.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin : Attribute
{
    /// <summary>The version is shown by the loader alone.</summary>
    public BepInPlugin(string guid, string name, string version) => (GUID, Name) = (guid, name);

    /// <summary>The plugin's unique id, also the name of its config file.</summary>
    public string GUID { get; }

    /// <summary>The plugin's display name, also its log source's name.</summary>
    public string Name { get; }
}

/// <summary>Names another plugin this one depends on; the loader alone reads it.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class BepInDependency : Attribute
{
    /// <summary>How strongly the plugin needs the other one.</summary>
    public enum DependencyFlags
    {
        /// <summary>The plugin loads after the other one when it is there, and alone when it is not.</summary>
        SoftDependency = 2,
    }

    /// <summary>The other plugin's GUID, and how strongly it is needed.</summary>
    public BepInDependency(string dependencyGuid, DependencyFlags flags)
    {
    }
}

/// <summary>The folders BepInEx keeps its files in.</summary>
public static class Paths
{
    /// <summary>The BepInEx folder inside the game's folder; the host sets it.</summary>
    public static string BepInExRootPath { get; set; } = Path.GetFullPath("BepInEx");

    /// <summary>The folder of the plugins' config files.</summary>
    public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
}
