/*
 * Builds the JavaScript that runs in the game's web view. Each statement is a self-calling
 * function that finds the CoreUI1 frame and may first evaluate the page script there. It then
 * returns, as a string, what the script's apply gives for the settings, the badge and the phone's
 * messages document. Any exception inside returns 'error: ' plus its text instead of escaping.
 * FindPhone reuses the fs list that FindFrame declares, so it works only after FindFrame inside
 * Wrap, and frames whose address cannot be read are skipped. Numbers use the invariant culture, so
 * the player's locale cannot change how they read.
 */
using System.Globalization;
using System.Text;

namespace EventList.Core;

/// <summary>
/// The strings the ticker runs in the game's web UI to set the list.
/// </summary>
public static class PageCalls
{
    /// <summary>The script's handle to its own namespace in the game's window.</summary>
    private const string Api = "w.__sleventlist";

    /// <summary>
    /// The statements that set w to the CoreUI1 page's frame, one whose address can
    /// be read; without such a frame the call answers 'nopage'.
    /// </summary>
    private const string FindFrame =
        "var fs=document.querySelectorAll('iframe'),w=null;"
        + "for(var i=0;i<fs.length;i++){var c=fs[i].contentWindow;if(!c)continue;"
        + "try{if(!/CoreUI1\\.html/i.test(String(c.location)))continue;}catch(e){continue;}"
        + "w=c;break;}"
        + "if(!w)return 'nopage';";

    /// <summary>
    /// The statements that set phone to the document of the phone's messages frame,
    /// or leave it null when there is none.
    /// </summary>
    private const string FindPhone =
        "var phone=null;"
        + "for(var j=0;j<fs.length;j++){var p=fs[j].contentWindow;if(!p)continue;"
        + "try{if(/PhoneSMS\\.html/i.test(String(p.location))){phone=p.document;break;}}catch(e){}}";

    /// <summary>
    /// A statement that applies the settings in the page, or the reason it could not.
    /// 'nopage' means the web UI is not up yet and the call can be tried again soon;
    /// 'missing' means the page script is not in the page yet.
    /// </summary>
    public static string Check(ListSettings settings, PhoneBadge badge) =>
        Wrap($"if(!{Api})return 'missing';{Apply(settings, badge)}");

    /// <summary>
    /// A statement that evaluates script in the page first, then applies the settings.
    /// An eval that leaves nothing behind answers 'install left no script'.
    /// </summary>
    public static string Install(string script, ListSettings settings, PhoneBadge badge) =>
        Wrap($"w.eval({Quote(script)});"
            + $"if(!{Api})return 'install left no script';{Apply(settings, badge)}");

    /// <summary>The applicable settings as an object literal, for the next check and the install.</summary>
    public static string Settings(ListSettings settings) =>
        $"{{maxHeight:{Number(settings.MaxHeight)},"
        + $"importantOnTop:{Bool(settings.IsImportantOnTop)},"
        + $"countdownOnTop:{Bool(settings.IsCountdownOnTop)},"
        + $"soonestFirst:{Bool(settings.IsCountdownSoonestFirst)}}}";

    /// <summary>The phone badge as an object literal.</summary>
    public static string Badge(PhoneBadge badge) =>
        $"{{waiting:{Number(badge.Waiting)},timed:{Bool(badge.HasTimeLimit)}}}";

    /// <summary>A C# string as a JavaScript string, ready to be spliced into a page script.</summary>
    public static string Quote(string text)
    {
        // The capacity covers the text plus the two enclosing quotes, though escapes may still
        // grow it; for a"b the result is the six characters "a\"b" including the quotes.
        StringBuilder builder = new StringBuilder(text.Length + 2).Append('\"');
        foreach (char character in text)
            switch (character)
            {
                /* control characters and line separators would end the string literal early */
                case < ' ' or '\u2028' or '\u2029': builder.Append(@"\u").Append(((int)character).ToString("x4", CultureInfo.InvariantCulture)); break;
                // Escaping the double quote keeps it from closing the literal early.
                case '\"': builder.Append("\\\""); break;
                // Backslashes are doubled, so an escape already written in the text, such as \n as
                // two characters, stays two characters in the page.
                case '\\': builder.Append(@"\\"); break;
                default: builder.Append(character); break;
            }

        // The closing quote completes the literal, so Install can place the result directly inside
        // w.eval(...).
        return builder.Append('\"').ToString();
    }

    /// <summary>Finds the phone, then returns what the page script's apply answers.</summary>
    private static string Apply(ListSettings settings, PhoneBadge badge) =>
        FindPhone
        + $"return String({Api}.apply({Settings(settings)},{Badge(badge)},phone));";

    /// <summary>A page script: the statements that set w to the UI page (FindFrame), this body's statements, and a catch.</summary>
    private static string Wrap(string body) =>
        $"(function(){{try{{{FindFrame}{body}}}catch(e){{return 'error: '+e;}}}})()";

    /// <summary>A number inside an object literal.</summary>
    private static string Number(int value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>A flag inside an object literal.</summary>
    private static string Bool(bool value) => value ? "true" : "false";
}
