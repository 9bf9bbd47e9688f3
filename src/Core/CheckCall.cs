/*
 * Caches the last check statement and rebuilds it through PageCalls.Check only when the settings
 * or the badge differ by value from those last used.
 */
namespace EventList.Core;

/// <summary>
/// The check for the values, built again only when one of them changes, so a
/// setting changed in game is rebuilt at the next step while the rest of the
/// steps stay the same string.
/// </summary>
public sealed class CheckCall
{
    private ListSettings? _settings;
    private PhoneBadge? _badge;
    private string _call = "";

    /// <summary>The check for these values, the same string when nothing changed.</summary>
    public string For(ListSettings settings, PhoneBadge badge)
    {
        // Records compare by value; the first call finds null stored and so always builds.
        if (settings.Equals(_settings) && badge.Equals(_badge)) return _call;

        _settings = settings;
        _badge = badge;
        return _call = PageCalls.Check(settings, badge);
    }
}
