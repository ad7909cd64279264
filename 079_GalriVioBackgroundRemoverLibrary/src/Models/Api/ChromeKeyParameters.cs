/*
 * Holds chroma-key settings: a key colour as a hex string and an integer threshold. The
 * parameterless constructor keeps the field defaults, which match the other constructor's optional
 * defaults.
 */
using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.BackgroundRemoverLibrary.Core.Models.Api
{
    public class ChromeKeyParameters
    {
        public string KeyColorHex = "#00FF00";
        public int ThreasHold = 200;
        public ChromeKeyParameters(string keyColorHex = "#00FF00", int threasHold = 200)
        {
            KeyColorHex = keyColorHex;
            ThreasHold = threasHold;
        }

        public ChromeKeyParameters()
        {
        }
    }
}
