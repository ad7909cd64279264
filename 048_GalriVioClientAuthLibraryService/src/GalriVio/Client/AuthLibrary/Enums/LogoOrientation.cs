namespace GalriVio.Client.AuthLibrary.Enums
{
    /// <summary>
    /// Which shape of logo is wanted: the horizontal (wide) logo or the square one.
    /// </summary>
    public enum LogoOrientation
    {
        Normal,
        Square,
        Horizontal,
        /// <summary>Same as <see cref="Horizontal"/>.</summary>
        Wide = Horizontal,
    }
}
