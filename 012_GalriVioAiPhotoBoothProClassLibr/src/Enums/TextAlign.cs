using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.AiPhotoBoothProClassLibrary.Enums
{
    /// <summary>
    /// A text layer's alignment, one shared instance for each stored alignment type.
    /// </summary>
    public sealed class TextAlign
    {
        public static readonly TextAlign Left = new(TextAlignType.Left);
        public static readonly TextAlign Center = new(TextAlignType.Center);
        public static readonly TextAlign Right = new(TextAlignType.Right);

        private TextAlign(TextAlignType type)
        {
            Type = type;
        }

        public TextAlignType Type { get; }

        /// <summary>Any value other than Center or Right aligns left.</summary>
        public static TextAlign GetTextAlign(TextAlignType type) => type switch
        {
            TextAlignType.Center => Center,
            TextAlignType.Right => Right,
            _ => Left,
        };
    }
}
