/*
 * Decides from game time alone when the ticker sends a check or an install, and what each answer
 * means, keeping at most one request out at a time. Step waits on an outstanding request until its
 * answer comes or AnswerWaitSeconds pass, then settles it. With nothing out, it sends a wanted
 * install once its retry time has come, and otherwise a check every CheckSeconds. Settling sets
 * the next check time, decides whether an install is wanted, and returns at most one log line.
 */
using System;
using System.Collections.Generic;

namespace EventList.Core;

/// <summary>
/// The page side of the ticker, with the window and the game kept away: what is asked of it next, and
/// what came of the answer. One request at a time, the next one only on the next check.
/// </summary>
public sealed class PageWatch
{
    /// <summary>How long the page is left alone between two checks, in seconds.</summary>
    public const double CheckSeconds = 2.0;
    /// <summary>How long an answer is waited for before the call counts as a failed one, in seconds.</summary>
    public const double AnswerWaitSeconds = 5.0;
    /// <summary>How long to wait before sending the page script again after an install failed, in seconds.</summary>
    public const double InstallRetrySeconds = 30.0;
    /// <summary>Most successful installs written to the log.</summary>
    public const int MostInstallsLogged = 10;
    /// <summary>Most distinct one off answers kept in the log.</summary>
    public const int MostAnswersLogged = 30;

    /// <summary>The request sent and still unanswered, or PageSend.Nothing when none is out.</summary>
    private PageSend _awaiting;
    /// <summary>The game time the request stops waiting at, in seconds.</summary>
    private double _answerDueAt;
    /// <summary>The game time the next request may go, in seconds.</summary>
    private double _nextCheckAt;
    /// <summary>The game time an install may be sent once more, after one that failed, in seconds.</summary>
    private double _nextInstallAt;
    /// <summary>Whether the page does not have the mod yet and an install should be sent.</summary>
    private bool _isInstallWanted;
    /// <summary>Installs resolved so far, so MostInstallsLogged lines fit one session.</summary>
    private int _installs;
    /// <summary>Answers already logged under their own text, so a page held in one state
    /// logs once instead of once per check.</summary>
    private readonly HashSet<string> _loggedAnswers = new();

    /// <summary>
    /// Something for the page this moment: maybe one request to send, and maybe a line for the log.
    /// <paramref name="reply"/> is the answer the outstanding request waited for, <c>null</c> when none.
    /// </summary>
    public PageTurn Step(double now, string? reply)
    {
        // While a request is out, nothing new is sent, and the reply given is taken as that
        // request's answer.
        if (_awaiting is not PageSend.Nothing)
        {
            // Example: a check sent at 10 s waits until 15 s, so a step at 12 s with no reply
            // returns nothing.
            if (reply is null && now < _answerDueAt)
                return new PageTurn(PageSend.Nothing, null);

            // A missing reply at or after the due time is settled as 'no answer'; either way this
            // step sends nothing, so the next request goes out on a later step at the earliest.
            return new PageTurn(PageSend.Nothing, Settle(reply ?? PageAnswer.NoAnswer, now));
        }

        // Installs come before checks and ignore _nextCheckAt: a check answered 'missing' at 13 s
        // leads to an install on the very next step, not at 15 s.
        if (_isInstallWanted && now >= _nextInstallAt)
            return Send(PageSend.Install, now);

        if (now >= _nextCheckAt)
            return Send(PageSend.Check, now);

        return new PageTurn(PageSend.Nothing, null);
    }

    /// <summary>
    /// Settles the outstanding request as one that could not be sent: there is no web view
    /// to run anything in.
    /// </summary>
    public string NotSent(double now) => Settle(PageAnswer.NoWebView, now);

    /// <summary>
    /// Settles the outstanding request as one that could not be sent: running it in the web view raised.
    /// </summary>
    public string RunFailed(double now, string message) => Settle(PageAnswer.RunFailedPrefix + message, now);

    /// <summary>Sends a request: the next answer read belongs to it.</summary>
    private PageTurn Send(PageSend send, double now)
    {
        _awaiting = send;
        _answerDueAt = now + AnswerWaitSeconds;
        return new PageTurn(send, null);
    }

    /// <summary>The outstanding request settled on its answer; the one line it is worth logging.</summary>
    private string? Settle(string answer, double now)
    {
        PageSend send = _awaiting;
        // Transient answers say nothing about the page itself, so they never change whether an
        // install is wanted.
        bool isTransient = answer is PageAnswer.NoWebView or PageAnswer.NoAnswer || answer.StartsWith(PageAnswer.RunFailedPrefix, StringComparison.Ordinal);
        _awaiting = PageSend.Nothing;
        // Every settled request, answered or not, holds the next check back by CheckSeconds.
        _nextCheckAt = now + CheckSeconds;

        // An install the page really answered goes to SettleInstall; 'nopage' takes the common
        // path, where it clears the wish to install until a later check answers 'missing' again.
        if (send is PageSend.Install && isTransient is false && answer is not PageAnswer.NoPage)
            return SettleInstall(answer, now);

        // A transient install failure is retried after CheckSeconds rather than
        // InstallRetrySeconds; any real answer other than 'missing' clears the wish to install.
        if (isTransient && send is PageSend.Install)
            _nextInstallAt = now + CheckSeconds;
        else if (isTransient is false)
            _isInstallWanted = answer is PageAnswer.Missing;

        // The answer text itself is the key, so 'nopage' is logged once per session no matter how
        // many checks return it.
        return LogOnce(answer, Describe(answer));
    }

    /// <summary>An install came back: a finished one leaves checks only, a failed one goes again.</summary>
    private string? SettleInstall(string answer, double now)
    {
        // An 'unsupported: ' answer counts as settled like 'ok', so no retry follows; anything
        // else, such as 'error: ...', is retried after InstallRetrySeconds.
        bool isSettled = answer is PageAnswer.Ok
            || answer.StartsWith(PageAnswer.OkWithNotePrefix, StringComparison.Ordinal)
            || answer.StartsWith(PageAnswer.UnsupportedPrefix, StringComparison.Ordinal);
        // Counted for every install the page answered, failed or not, so the cap on success lines
        // also counts the failures.
        _installs++;
        _isInstallWanted = isSettled is false;
        if (isSettled is false)
        {
            _nextInstallAt = now + InstallRetrySeconds;
            return LogOnce("install: " + answer, $"sending the page script failed, trying again every {InstallRetrySeconds:0}s: {Describe(answer)}");
        }

        // Marking the answer as seen keeps a following check that answers 'ok' from logging it
        // again; unlike LogOnce, this add ignores MostAnswersLogged.
        _loggedAnswers.Add(answer);
        // Example: the eleventh install, after page reloads, still applies but writes no line.
        return _installs <= MostInstallsLogged
            ? "page script sent to CoreUI1 (install " + _installs + "): " + Describe(answer)
            : null;
    }

    /// <summary>Keeps only first look at each answer, and only so many of them; later copies are noise.</summary>
    private string? LogOnce(string key, string line) =>
        _loggedAnswers.Count < MostAnswersLogged && _loggedAnswers.Add(key) ? line : null;

    /// <summary>What an answer from the page means, in one line of the log.</summary>
    private static string Describe(string answer) =>
        answer switch {
            PageAnswer.Ok => "the events list is held to its height",
            PageAnswer.NoPage => "no CoreUI1 page in the web UI yet (main menu or loading)",
            PageAnswer.Missing => "the page script is not in CoreUI1 (first visit, or the page reloaded); sending it",
            PageAnswer.NoWebView => "the game's web UI is not up yet",
            PageAnswer.NoAnswer => $"the web UI did not answer within {AnswerWaitSeconds:0}s",
            PageAnswer.InstallLeftNothing => "the page script ran but left nothing behind",
            _ when answer.StartsWith(PageAnswer.OkWithNotePrefix, StringComparison.Ordinal) =>
                Describe(PageAnswer.Ok) + "; " + answer[PageAnswer.OkWithNotePrefix.Length..],
            _ when answer.StartsWith(PageAnswer.RunFailedPrefix, StringComparison.Ordinal) =>
                "could not run script in the web UI: " + answer[PageAnswer.RunFailedPrefix.Length..],
            _ when answer.StartsWith(PageAnswer.UnsupportedPrefix, StringComparison.Ordinal) =>
                "CoreUI1 is not the page this mod was written for, so the list is left as the game draws it (" + answer + ")",
            _ => "the page answered: " + answer,
        };
}

/// <summary>
/// What the ticker should do next for the page: which request, if any, and a line worth writing to the log, if any.
/// </summary>
public readonly record struct PageTurn(PageSend Send, string? LogLine);
