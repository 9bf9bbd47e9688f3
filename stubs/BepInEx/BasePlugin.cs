/*
 * Stand-in for BepInEx's IL2CPP loader: the plugin base class and the list of loaded plugins. Like
 * the loader, BasePlugin names its log source and config file from its own [BepInPlugin]. Added
 * components are kept so the host can call their Update every frame, as Unity does.
 */
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Unity.IL2CPP;

/// <summary>What every IL2CPP plugin derives from.</summary>
public abstract class BasePlugin
{
    /// <summary>Gives the plugin its log and its config file, Paths.ConfigPath/GUID.cfg.</summary>
    protected BasePlugin()
    {
        BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>()
            ?? throw new InvalidOperationException($"{GetType()} has no [BepInPlugin]");
        Log = Logger.CreateLogSource(metadata.Name);
        Config = new(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
    }

    /// <summary>The plugin's log.</summary>
    public ManualLogSource Log { get; }

    /// <summary>The plugin's config file.</summary>
    public ConfigFile Config { get; }

    /// <summary>The components added so far, for the host's frames.</summary>
    public List<MonoBehaviour> Components { get; } = new();

    /// <summary>Called once the plugin is created.</summary>
    public abstract void Load();

    /// <summary>A new component of type <typeparamref name="T"/>, updated every frame from now on.</summary>
    public T AddComponent<T>() where T : MonoBehaviour
    {
        T component = (T)Activator.CreateInstance(typeof(T), (nint)0)!;
        Components.Add(component);
        return component;
    }
}

/// <summary>The loader that found the plugins.</summary>
public sealed class IL2CPPChainloader
{
    /// <summary>The one loader.</summary>
    public static IL2CPPChainloader Instance { get; } = new();

    /// <summary>The loaded plugins by GUID; the host fills it.</summary>
    public Dictionary<string, BepInPlugin> Plugins { get; } = new();
}
