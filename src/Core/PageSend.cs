namespace EventList.Core;

/// <summary>What to send to the game's SMS page this step: nothing, a check, or a full install of the script.</summary>
public enum PageSend
{
    /// <summary>Send nothing this step.</summary>
    Nothing,

    /// <summary>Send the check script.</summary>
    Check,

    /// <summary>Send the full install script.</summary>
    Install,
}
