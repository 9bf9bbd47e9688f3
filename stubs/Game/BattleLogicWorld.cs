/*
 * Stand-in for the game's world (GameCore.HotUpdate.Battle.Logic): the phone's conversations with
 * their messages, and the strangers the game marks lost. The host fills them.
 */
namespace GameCore.HotUpdate.Battle.Logic;

/// <summary>The running game's world.</summary>
public sealed class BattleLogicWorld : BaseSingleton<BattleLogicWorld>
{
    /// <summary>The phone's texts.</summary>
    public PhoneSMSManager? _PhoneSMSManager;

    /// <summary>The strangers the player helps.</summary>
    public StrangerSupportManager? _StrangerSupportManager;
}

/// <summary>The phone's messages app.</summary>
public sealed class PhoneSMSManager
{
    /// <summary>Whether the phone cannot be used yet.</summary>
    public bool IsLocked;

    /// <summary>The conversations, one a contact.</summary>
    public List<PhoneConversation>? _conversations;

    /// <summary>Whether the conversation holds an event text not accepted yet.</summary>
    public bool HasPendingEvent(PhoneConversation conversation) =>
        conversation.Messages?.Any(message => message.IsEvent && message.EventState is "pending") is true;
}

/// <summary>The texts with one contact.</summary>
public sealed class PhoneConversation
{
    /// <summary>The contact's id.</summary>
    public int ContactId { get; set; }

    /// <summary>Whether the contact has died.</summary>
    public bool IsContactDead { get; set; }

    /// <summary>The texts, oldest first.</summary>
    public List<PhoneMessage>? Messages { get; set; }
}

/// <summary>One text.</summary>
public sealed class PhoneMessage
{
    /// <summary>Whether the text offers an event.</summary>
    public bool IsEvent { get; set; }

    /// <summary>The event's state: pending until accepted, then accepted.</summary>
    public string EventState { get; set; } = "";

    /// <summary>The game time, in seconds, the event's countdown runs out at; 0 for none.</summary>
    public long TaskDeadlineGameSec { get; set; }
}

/// <summary>The strangers the player helps, some of them lost.</summary>
public sealed class StrangerSupportManager
{
    /// <summary>The contacts the game has marked lost.</summary>
    public HashSet<int> LostContacts { get; } = new();

    /// <summary>Whether the game has marked the contact lost.</summary>
    public bool IsLost(int contactId) => LostContacts.Contains(contactId);
}
