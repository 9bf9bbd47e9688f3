/*
 * The rules the page rests on: when PageWatch sends a check or an install and what each answer
 * leads to, the height clamp and its log phrase, the reply slot, and the badge read off the phone.
 */
using EventList.Adapters;
using EventList.Core;
using GameCore.HotUpdate.Battle.Logic;
using Xunit;

namespace EventList.Tests;

/// <summary>
/// Each test builds its own PageWatch, ReplySlot or PhoneTexts, but the badge test works on the
/// shared BattleLogicWorld singleton, so it replaces both managers before it reads anything.
/// </summary>
public sealed class CoreTests
{
    /// <summary>
    /// The install goes out on the step right after "missing", with no two-second wait; the next
    /// check is timed from the last answer, so after the "ok" at 0.3 the step at 2.2 sends nothing
    /// and the one at 2.3 sends the check.
    /// </summary>
    [Fact]
    public void Watch_InstallsOnMissing_AheadOfTheCheckTime_ThenChecksEveryTwoSeconds()
    {
        PageWatch watch = new();
        Assert.Equal(PageSend.Check, watch.Step(0, null).Send);
        Assert.Contains("not in CoreUI1", watch.Step(0.1, "missing").LogLine);
        Assert.Equal(PageSend.Install, watch.Step(0.2, null).Send);
        Assert.StartsWith("page script sent to CoreUI1 (install 1)", watch.Step(0.3, "ok").LogLine);

        Assert.Equal(PageSend.Nothing, watch.Step(2.2, null).Send);
        Assert.Equal(PageSend.Check, watch.Step(2.3, null).Send);
        // The install's 'ok' was logged already.
        Assert.Null(watch.Step(2.4, "ok").LogLine);
    }

    /// <summary>
    /// A call unanswered for 5s is settled at 5, and the next check is due 2s later, at 7.
    /// </summary>
    [Fact]
    public void Watch_SettlesUnansweredAndUnsentCalls_AsTransient_KeepingTheInstallWanted()
    {
        PageWatch watch = new();
        watch.Step(0, null);
        Assert.Equal(new PageTurn(PageSend.Nothing, null), watch.Step(4.9, null));
        Assert.Contains("did not answer within 5s", watch.Step(5, null).LogLine);

        Assert.Equal(PageSend.Check, watch.Step(7, null).Send);
        watch.Step(7.1, "missing");
        Assert.Equal(PageSend.Install, watch.Step(7.2, null).Send);
        // A web view that is not up yet puts the retry 2s away, at 9.2, not 30s away.
        Assert.Contains("not up yet", watch.NotSent(7.2));
        Assert.Equal(PageSend.Nothing, watch.Step(9.1, null).Send);
        Assert.Equal(PageSend.Install, watch.Step(9.2, null).Send);
        Assert.Contains("could not run script in the web UI: boom", watch.RunFailed(9.2, "boom"));
        // A failed script run is also transient, so the install is sent again at 11.2.
        Assert.Equal(PageSend.Install, watch.Step(11.2, null).Send);
    }

    /// <summary>
    /// An "error:" answer to the install at 0.3 holds further installs until 30.3, while checks
    /// still run at 2.3.
    /// </summary>
    [Fact]
    public void Watch_RetriesAFailedInstallAfterThirtySeconds_AndTakesUnsupportedAsSettled()
    {
        PageWatch watch = new();
        watch.Step(0, null);
        watch.Step(0.1, "missing");
        watch.Step(0.2, null);
        Assert.Contains("failed, trying again every 30s", watch.Step(0.3, "error: TypeError").LogLine);

        Assert.Equal(PageSend.Check, watch.Step(2.3, null).Send);
        watch.Step(2.4, "missing");
        Assert.Equal(PageSend.Install, watch.Step(30.3, null).Send);
        // An "unsupported:" answer ends the install attempt, and checks resume 2s later, at 32.4.
        Assert.Contains("CoreUI1 is not the page", watch.Step(30.4, "unsupported: no events list").LogLine);
        Assert.Equal(PageSend.Check, watch.Step(32.4, null).Send);
    }

    /// <summary>
    /// Heights are clamped to 60–600, with 0 giving 136, and 200 stays as it is. Once
    /// ImportantOnTop is false, the later flags are left out of the description.
    /// </summary>
    [Theory]
    [InlineData(0, true, true, true, "list at most 136px tall, emergencies then countdowns on top, countdowns soonest first")]
    [InlineData(30, true, false, true, "list at most 60px tall, emergencies on top, countdowns in the game's order")]
    [InlineData(1000, false, true, true, "list at most 600px tall, game's order kept")]
    [InlineData(200, true, true, false, "list at most 200px tall, emergencies then countdowns on top, countdowns among themselves in the game's order")]
    public void Settings_ClampTheHeight_AndDescribeUpToTheFirstFlagOff(int height, bool important, bool countdown, bool soonest, string described) =>
        Assert.Equal(described, ListSettings.From(height, important, countdown, soonest).Describe());

    /// <summary>
    /// Only the token from the latest Open is taken, and Take empties the slot.
    /// </summary>
    [Fact]
    public void ReplySlot_DropsTheAnswersOfOlderCalls()
    {
        ReplySlot slot = new();
        int old = slot.Open();
        slot.Offer(old, "late");
        int current = slot.Open();
        slot.Offer(old, "late again");
        Assert.Null(slot.Take());
        slot.Offer(current, "ok");
        Assert.Equal("ok", slot.Take());
        Assert.Null(slot.Take());
    }

    /// <summary>
    /// Contact 2 is dead and contact 4 is lost, contact 3 has only accepted texts, and contact 1's
    /// third text is not an event. That leaves 2 waiting texts, none of them timed.
    /// </summary>
    [Fact]
    public void Badge_CountsPendingEventTexts_OfLivingContactsNotLost_OnAnUnlockedPhone()
    {
        BattleLogicWorld world = BattleLogicWorld.Instance;
        world._StrangerSupportManager = new();
        world._StrangerSupportManager.LostContacts.Add(4);
        PhoneConversation open = Conversation(5, Text("pending", 0));
        world._PhoneSMSManager = new()
        {
            _conversations =
            [
                Conversation(1, Text("pending", 0), Text("accepted", 900), new() { EventState = "pending", TaskDeadlineGameSec = 900 }),
                Conversation(2, Text("pending", 600)),
                Conversation(3, Text("accepted", 600)),
                Conversation(4, Text("pending", 600)),
                open,
            ],
        };
        world._PhoneSMSManager._conversations[1].IsContactDead = true;
        PhoneTexts texts = new(_ => { });

        Assert.Equal((2, false), (texts.Read().Waiting, texts.Read().HasTimeLimit));
        // Counts are per text, not per contact, so a second pending text for contact 5 makes 3,
        // and its 5400 deadline sets HasTimeLimit.
        open.Messages!.Add(Text("pending", 5400));
        Assert.Equal((3, true), (texts.Read().Waiting, texts.Read().HasTimeLimit));
        world._PhoneSMSManager.IsLocked = true;
        Assert.Same(PhoneBadge.None, texts.Read());
    }

    private static PhoneMessage Text(string state, long deadline) => new() { IsEvent = true, EventState = state, TaskDeadlineGameSec = deadline };

    private static PhoneConversation Conversation(int contact, params PhoneMessage[] messages) => new() { ContactId = contact, Messages = [.. messages] };
}
