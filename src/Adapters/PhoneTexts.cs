/*
 * Walks the battle world's phone conversations and collects the state and deadline of every event
 * message, from which the badge is built. Reading failures turn into the empty badge, with only
 * the first one logged.
 */
using System.Collections.Generic;
using EventList.Core;
using GameCore.HotUpdate.Battle.Logic;

namespace EventList.Adapters;

/// <summary>Reads what the phone's event badge is built from: each pending event text with its state and deadline.</summary>
internal sealed class PhoneTexts(Action<string> log)
{
    /// <summary>The badge now, or the empty badge when the texts cannot be read.</summary>
    public PhoneBadge Read()
    {
        try
        {
            // EventTexts is an iterator, so its reads run as the sequence is enumerated, not at
            // this call.
            return PhoneBadge.Of(EventTexts());
        }
        catch (Exception error)
        {
            // The flag stays set, so later failures, even different ones, are never logged.
            if (!_isFailureLogged) _log("could not read the phone's texts, so the event badge is hidden (logged once): " + error.Message);
            _isFailureLogged = true;
            return PhoneBadge.None;
        }
    }

    private readonly Action<string> _log = log;
    private bool _isFailureLogged;

    /// <summary>Every pending event text with its state and deadline; nothing when the world is gone or the phone is locked.</summary>
    private static IEnumerable<EventText> EventTexts()
    {
        var world = GameSingleton.Existing<BattleLogicWorld>();
        var phone = world?._PhoneSMSManager;
        // A missing world or phone and a locked phone all give an empty sequence.
        if (world == null || phone == null || phone.IsLocked)
        {
            yield break;
        }
        var conversations = phone._conversations;
        if (conversations == null)
        {
            yield break;
        }
        var strangers = world._StrangerSupportManager;
        for (var c = 0; c < conversations.Count; c++)
        {
            var conv = conversations[c];
            var messages = conv?.Messages;
            // Conversations with a dead contact are skipped, as are those whose contact the
            // stranger manager reports lost and those with no pending event.
            if (conv == null || messages == null || conv.IsContactDead) continue;
            if (strangers != null && strangers.IsLost(conv.ContactId)) continue;
            if (!phone.HasPendingEvent(conv)) continue;
            for (var m = 0; m < messages.Count; m++)
            {
                var msg = messages[m];
                // Only event messages count, and every event message in a pending conversation is
                // yielded.
                if (msg != null && msg.IsEvent) yield return new(msg.EventState, msg.TaskDeadlineGameSec);
            }
        }
    }
}
