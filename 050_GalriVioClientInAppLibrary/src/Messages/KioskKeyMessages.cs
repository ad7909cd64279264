namespace GalriVio.Client.InAppLibrary.Messages
{
    /// <summary>Sent on a kiosk key press.</summary>
    public sealed record KioskKeyDownMessage(string Key);

    /// <summary>Sent on a kiosk key release.</summary>
    public sealed record KioskKeyUpMessage(string Key);
}
