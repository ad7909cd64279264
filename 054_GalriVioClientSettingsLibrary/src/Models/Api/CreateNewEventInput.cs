/*
 * Input for creating an event: details, a type selection that starts non-null, an optional source
 * event to copy, and an orientation defaulting to Portrait.
 */
using GalriVio.Client.SettingsLibrary.Enums;

namespace GalriVio.Client.SettingsLibrary.Models.Api
{
    public class CreateNewEventInput
    {
        public EventInfo EventInformation { get; set; }
        public EventTypeSelection EventTypeSelection { get; set; } = new EventTypeSelection();

        public int? EventToCopyFromLocalId { get; set; }

        /// <summary>Yeni eventin yönü.</summary>
        public OutputOrientation OutputOrientation { get; set; }
    }
}
