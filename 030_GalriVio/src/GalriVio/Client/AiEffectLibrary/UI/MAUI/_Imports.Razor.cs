#pragma warning disable 1591

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI
{
    public class _Imports
    {
        /// <summary>
        /// Execute has an empty body, so calling it does nothing.
        /// </summary>
        protected void Execute()
        {
        }
    }
}
