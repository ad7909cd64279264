namespace GalriVio.Client.WhiteLabelingLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Ürüne özel varsayılan logo (paketlenmiş kare logo).
    /// </summary>
    public sealed class ProductLogo
    {
        /// <summary>
        /// Stored as given; AddProductLogo trims the path and rejects blank ones.
        /// </summary>
        public ProductLogo(string squareLogoSrc) => SquareLogoSrc = squareLogoSrc;
        public string SquareLogoSrc { get; }
    }
}
