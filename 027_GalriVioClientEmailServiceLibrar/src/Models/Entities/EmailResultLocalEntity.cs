/*
 * Local database record of one email send, linking local and cloud ids of its session result,
 * selected media and event. It moves through EmailResultLocalStatus until SetAsCompleted stamps a
 * UTC completion time and raises EmailCompleted. GetDtoModel builds the DTO that goes to the
 * cloud, and SetParameters copies a returned DTO back in.
 */
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using Core = GalriVio.EmailServiceLibrary.Core.Models;
using System.Text.Json.Serialization;

namespace GalriVio.Client.EmailServiceLibrary.Models.Entities
{
    public class EmailResultLocalEntity : IDbEntityObject
    {
        /// <summary>
        /// A public delegate field, not an event; SetAsCompleted invokes it with this entity as
        /// sender.
        /// </summary>
        public EventHandler? EmailCompleted;
        public string? CloudId { get; set; }
        public EmailResultLocalStatus Status { get; set; } = EmailResultLocalStatus.Initialized;
        public string? Message { get; set; }
        public int? SessionResultLocalId { get; set; }
        public string? SessionResultCloudId { get; set; }
        public int SelectedMediaLocalId { get; set; }
        public string? SelectedMediaCloudId { get; set; }
        public int? EventLocalId { get; set; }
        public string? EventCloudId { get; set; }
        public Core.Api.EmailResultCode ResultCode { get; set; }
        public Core.Api.EmailSendRequest? Request { get; set; }
        public DateTime CompletedTime { get; set; }

        /// <summary>
        /// These derived flags are excluded from JSON serialization; they are true only for a
        /// non-null, non-empty cloud id.
        /// </summary>
        [JsonIgnore]
        public bool IsEventCloudObjectExist => !string.IsNullOrEmpty(EventCloudId);
        [JsonIgnore]
        public bool IsSessionCloudObjectExist => !string.IsNullOrEmpty(SessionResultCloudId);

        public int LocalId { get; set; }
        public DateTime GeneratedTime { get; set; }
        public DateTime UpdatedTime { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// Only cloud-facing fields are copied; local ids, Status, CompletedTime and the local
        /// timestamps stay out of the DTO.
        /// </summary>
        public Core.Dto.EmailResultDto GetDtoModel()
        {
            return new()
            {
                CloudId = CloudId,
                EventCloudId = EventCloudId,
                Message = Message,
                ResultCode = ResultCode,
                SessionResultCloudId = SessionResultCloudId,
                SelectedMediaCloudId = SelectedMediaCloudId,
                Request = Request
            };
        }

        internal void SetAsCompleted()
        {
            Status = EmailResultLocalStatus.Completed;
            CompletedTime = DateTime.UtcNow;

            // Raised after Status and CompletedTime are set, so handlers already see the completed
            // state.
            EmailCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Overwrites local fields from a cloud DTO; EventCloudId and SessionResultCloudId are not
        /// taken from it.
        /// </summary>
        internal void SetParameters(Core.Dto.EmailResultDto result)
        {
            CloudId = result.CloudId;
            Message = result.Message;
            Request = result.Request;
            ResultCode = result.ResultCode;
            // An empty SelectedMediaCloudId in the DTO keeps the id already held instead of
            // clearing it.
            if (!string.IsNullOrEmpty(result.SelectedMediaCloudId))
            {
                SelectedMediaCloudId = result.SelectedMediaCloudId;
            }
            UpdatedTime = DateTime.UtcNow;
        }
    }
}
