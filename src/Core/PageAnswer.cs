namespace EventList.Core;

/// <summary>The answers a page call may give.</summary>
public static class PageAnswer
{
    /// <summary>What a page call's answer may start with.</summary>
    public const string Ok = "ok";

    /// <summary>The answer's prefix before a note the page appended to a good answer.</summary>
    public const string OkWithNotePrefix = Ok + "; ";

    /// <summary>The answer when the SMS page holds no list button, so nothing was installed.</summary>
    public const string NoPage = "nopage";

    /// <summary>The answer when the installed button's node left the page.</summary>
    public const string Missing = "missing";

    /// <summary>The answer when the install found the button and left no script under it.</summary>
    public const string InstallLeftNothing = "install left no script";

    /// <summary>The prefix of an answer naming what the page does not support.</summary>
    public const string UnsupportedPrefix = "unsupported: ";

    /// <summary>The answer our logic makes when the game's web view is not at hand.</summary>
    public const string NoWebView = "no web view";

    /// <summary>The answer our logic makes when a call's answer does not arrive.</summary>
    public const string NoAnswer = "no answer";

    /// <summary>The answer's prefix our logic makes when a call throws in the web view.</summary>
    public const string RunFailedPrefix = "run failed: ";
}
