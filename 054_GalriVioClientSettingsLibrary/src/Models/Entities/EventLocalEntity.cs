/*
 * Local, cloud-syncable event record holding counters, status, settings and orientation,
 * convertible to and from the EventDtoModel exchanged with the server. Two DTO builders share the
 * same field mapping: the override sends every setting, and the overload drops settings whose key
 * is in the user-private list. UpdateCurrentParameters goes the other way and refreshes only name,
 * motto, settings, owner and AI credits from an incoming DTO.
 */
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Event;

namespace GalriVio.Client.SettingsLibrary.Models.Entities
{
    public class EventLocalEntity : CloudSyncableVersionControlObject<EventDtoModel>
    {
       
        public EventTypeSelection EventTypeSelection { get; set; } = new EventTypeSelection();

        public int MediaCount { get; set; }
        public int ShareCount { get; set; }
        public int PrintCount { get; set; }
        public int AiCreditsSpentCount { get; set; }

        public string Status { get; set; }

        public List<SettingEntry> Settings { get; set; }

        public string EventName { get; set; }
        public string EventMotto { get; set; }

        public OutputOrientation OutputOrientation { get; set; }
        /// <summary>Son aktif eventleri listelemek için UTC zaman.</summary>
        public DateTime? LastSelectedAtUtc { get; set; }


        public override EventDtoModel GetDtoModel()
        {
            // Activity and update times both take UpdatedTime; media, share and print counts are
            // not set here.
            return new EventDtoModel()
            {
                LastActivityTime = UpdatedTime,
                UpdatedAtUtc = UpdatedTime,
                CloudId = CloudId,
                EventMotto = EventMotto,
                EventName = EventName,
                GeneratedTime = GeneratedTime,
                Settings = Settings,
                AiCreditsSpent = AiCreditsSpentCount
            };
        }

        /// <summary>
        /// Genel (herkese açık) ayarlar gönderilir; kişisel ayarlar gönderilmez.
        /// </summary>
        public EventDtoModel GetDtoModel(List<string> userPrivateKeys)
        {
            // Null Settings stays null; otherwise, e.g. keys A, B and C with private list [B] send
            // only A and C.
            var dto = new EventDtoModel()
            {
                LastActivityTime = UpdatedTime,
                UpdatedAtUtc = UpdatedTime,
                CloudId = CloudId,
                EventMotto = EventMotto,
                EventName = EventName,
                GeneratedTime = GeneratedTime,
                Settings = Settings?.Where(s => !userPrivateKeys.Contains(s.Key)).ToList()
            };

            dto.AiCreditsSpent = AiCreditsSpentCount;

            return dto;
        }

        public override void UpdateCurrentParameters(EventDtoModel eventDto)
        {
            EventName = eventDto.EventName;
            EventMotto = eventDto.EventMotto;
            // The DTO's list is assigned by reference, not copied, so later edits to that list
            // show here.
            Settings = eventDto.Settings;
            OwnerUserId = eventDto.UserId;
            AiCreditsSpentCount = eventDto.AiCreditsSpent;
        }
    }
}
