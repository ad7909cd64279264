/*
 * Declares an empty class with no fields, properties or behavior.
 */
using System.Net.Http.Json;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models
{
    public class PriceModel
    {
    }
}
