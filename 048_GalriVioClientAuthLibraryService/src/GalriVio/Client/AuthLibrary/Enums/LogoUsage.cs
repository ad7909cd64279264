namespace GalriVio.Client.AuthLibrary.Enums
{
    /// <summary>
    /// Where a logo is shown; it decides which branding applies and whether the event's own logo
    /// is used.
    /// </summary>
    public enum LogoUsage
    {
        Normal,
        Login,
        Toolbar,
        /// <summary>An event screen: the event's own logo comes first.</summary>
        EventField,
        /// <summary>Same as <see cref="EventField"/>.</summary>
        Event = EventField,
    }
}
