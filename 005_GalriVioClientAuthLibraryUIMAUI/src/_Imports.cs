/*
 * Declares an empty class with a protected Execute method that does nothing.
 */
using Microsoft.Maui.Controls;

namespace GalriVio.Client.AuthLibrary.UI.MAUI
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
