/*
 * Each frame the watch turns the replies gathered since the last step into a decision. When it
 * asks, the current badge goes to the SMS web view in either the full install script or a check.
 * Replies come back on later frames through the reply slot, and failures to reach or run the page
 * are handed to the watch, which supplies the line to log.
 */
using System.Reflection;
using EventList.Core;
using GameCore.HotUpdate.ReduxUI;
using Vuplex.WebView;

namespace EventList.Adapters;

/// <summary>Drives the event list's page script in the game's SMS web view.</summary>
internal sealed class ListPage(ListSettings settings, Func<PhoneBadge> readBadge, Action<string> log)
{
    /// <summary>The embedded page script's resource name.</summary>
    private const string ScriptResource = "EventList.eventlist.js";

    private readonly PageWatch _watch = new();
    private readonly ReplySlot _replies = new();
    private readonly CheckCall _check = new();
    private readonly Action<string> _log = log;
    private ListSettings _settings = settings;
    private Func<PhoneBadge> _readBadge = readBadge;
    private string? _script;

    /// <summary>Swap in edited settings and the reopened phone's badge source.</summary>
    public void Use(ListSettings settings, Func<PhoneBadge> readBadge)
    {
        _settings = settings;
        _readBadge = readBadge;
    }

    /// <summary>One step: take what arrived, let the watch decide, read the badge and send when it says so.</summary>
    public void Tick(double now)
    {
        // Draining the reply slot first lets the watch decide with every answer that arrived since
        // the previous step.
        var turn = _watch.Step(now, _replies.Take());
        if (turn.LogLine != null) _log(turn.LogLine);
        if (turn.Send == PageSend.Nothing) return;
        // The badge is read only on steps that send, so quiet frames never touch the phone's
        // texts.
        var badge = _readBadge();
        var javaScript = turn.Send == PageSend.Install ? PageCalls.Install(Script(), _settings, badge) : _check.For(_settings, badge);
        var failure = Run(javaScript, now);
        if (failure != null) _log(failure);
    }

    /// <summary>Run one script in the game's SMS web view, its answer coming back on a later frame through the reply slot.</summary>
    /// <returns>The error to log, when the web view is not at hand or the script could not run.</returns>
    private string? Run(string javaScript, double now)
    {
        // Any missing link in this chain yields null, and the failure is then handed to the watch
        // rather than thrown.
        var webView = GameSingleton.Existing<ReduxUISystem>()?.GetWebUILayer()?.canvasWebViewPrefab?.WebView;
        if (webView is null) return _watch.NotSent(now);
        // The call is opened before the script runs, so the later answer is offered under this
        // call and not a newer one.
        var call = _replies.Open();
        try
        {
            // A null result is passed on as an empty string.
            webView.ExecuteJavaScript(javaScript, new Action<string>(result => _replies.Offer(call, result ?? "")));
            return null;
        }
        catch (Exception error)
        {
            return _watch.RunFailed(now, error.Message);
        }
    }

    /// <summary>The page script from the embedded resource, read once and kept.</summary>
    /// <exception cref="InvalidOperationException">The resource is missing from the assembly.</exception>
    private string Script()
    {
        // The resource is read once per instance. A missing resource throws on every install step,
        // and the exception escapes Tick.
        if (_script != null) return _script;
        using var stream = typeof(ListPage).Assembly.GetManifestResourceStream(ScriptResource) ?? throw new InvalidOperationException($"{ScriptResource} is not embedded");
        using var reader = new StreamReader(stream);
        return _script = reader.ReadToEnd();
    }
}
