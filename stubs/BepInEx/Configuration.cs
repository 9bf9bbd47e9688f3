/*
 * Stand-in for BepInEx's config: a plugin's .cfg file of [Section] headers and Key = value lines.
 * Bind writes every bound setting with its description and reads back what a user edited in the
 * file; Reload reads the file again and raises SettingChanged on each entry whose value changed.
 */
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration;

/// <summary>One plugin's config file and the settings bound to it.</summary>
public sealed class ConfigFile
{
    private readonly List<ConfigEntryBase> _entries = new();
    /// <summary>Guards the entries and the values read, since a reload may come from another thread.</summary>
    private readonly object _gate = new();
    /// <summary>The values the file held when last read, by "Section/Key".</summary>
    private Dictionary<string, string> _values;

    /// <summary>Reads what the file at <paramref name="configPath"/> holds, if it exists.</summary>
    public ConfigFile(string configPath)
    {
        ConfigFilePath = configPath;
        _values = Read();
    }

    /// <summary>The file's full path.</summary>
    public string ConfigFilePath { get; }

    /// <summary>The setting, with the value the file gives it or else its default, written back to the file.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        lock (_gate)
        {
            ConfigEntry<T> entry = new(this, section, key, defaultValue, configDescription);
            if (_values.TryGetValue(entry.Path, out string? text)) entry.SetText(text);
            _entries.Add(entry);
            Save();
            return entry;
        }
    }

    /// <summary>Reads the file again and raises SettingChanged on each entry whose value it changed.</summary>
    public void Reload()
    {
        // Raised inside the lock, so a second reload waits until the first one's changes are applied.
        lock (_gate)
        {
            _values = Read();
            foreach (ConfigEntryBase entry in _entries)
                if (_values.TryGetValue(entry.Path, out string? text) && entry.SetText(text))
                    entry.OnSettingChanged();
        }
    }

    private Dictionary<string, string> Read()
    {
        Dictionary<string, string> values = new();
        if (!File.Exists(ConfigFilePath)) return values;
        string section = "";
        foreach (string raw in File.ReadAllLines(ConfigFilePath))
        {
            string line = raw.Trim();
            if (line.Length is 0 || line.StartsWith('#')) continue;
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line[1..^1].Trim();
                continue;
            }

            int equals = line.IndexOf('=');
            if (equals > 0) values[section + "/" + line[..equals].Trim()] = line[(equals + 1)..].Trim();
        }

        return values;
    }

    private void Save()
    {
        StringBuilder text = new();
        foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(entry => entry.Section))
        {
            text.Append('[').Append(section.Key).AppendLine("]").AppendLine();
            foreach (ConfigEntryBase entry in section)
            {
                foreach (string line in entry.Description.Description.Split('\n'))
                    text.Append("## ").AppendLine(line);
                text.Append("# Default value: ").AppendLine(entry.DefaultText)
                    .Append(entry.Key).Append(" = ").AppendLine(entry.Text).AppendLine();
            }
        }

        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
        File.WriteAllText(ConfigFilePath, text.ToString());
    }
}

/// <summary>A setting bound to a config file, whatever its type.</summary>
public abstract class ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription description)
{
    /// <summary>The file the setting is bound to.</summary>
    internal ConfigFile ConfigFile { get; } = configFile;

    /// <summary>The [Section] it stands under.</summary>
    internal string Section { get; } = section;

    /// <summary>Its key in the section.</summary>
    internal string Key { get; } = key;

    /// <summary>What the file says of it.</summary>
    internal ConfigDescription Description { get; } = description;

    /// <summary>Raised when the value changes.</summary>
    public event EventHandler? SettingChanged;

    internal string Path => Section + "/" + Key;

    internal abstract string Text { get; }

    internal abstract string DefaultText { get; }

    /// <summary>Takes a value written in the file; false when it is unreadable or the same as now.</summary>
    internal abstract bool SetText(string text);

    internal void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
}

/// <summary>A setting of type <typeparamref name="T"/>.</summary>
public sealed class ConfigEntry<T> : ConfigEntryBase
{
    /// <summary>The value when the file gives none.</summary>
    private readonly T _defaultValue;
    private T _value;

    internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
        : base(configFile, section, key, description) => (_defaultValue, _value) = (defaultValue, defaultValue);

    /// <summary>The setting's value now.</summary>
    public T Value => _value;

    internal override string Text => Format(_value);

    internal override string DefaultText => Format(_defaultValue);

    internal override bool SetText(string text)
    {
        T value;
        try
        {
            value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
        catch (Exception error) when (error is FormatException or InvalidCastException or OverflowException)
        {
            // An unreadable value keeps the one before, as the loader does.
            return false;
        }

        if (EqualityComparer<T>.Default.Equals(value, _value)) return false;
        _value = value;
        return true;
    }

    private static string Format(T value) =>
        value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
}

/// <summary>What the config file says of a setting.</summary>
public sealed class ConfigDescription
{
    /// <summary>A description, and tags that a mod manager reads; the file shows only the description.</summary>
    public ConfigDescription(string description, params object[] tags) => Description = description;

    /// <summary>The text written above the setting.</summary>
    internal string Description { get; }
}
