/*
 * Keeps one SMS send result in the local database, linked to an event and a session result by
 * local ids and by cloud ids. It converts to and from the SmsResultDto exchanged with the cloud.
 * SetParameters copies the cloud-side fields from a DTO and stamps UpdatedTime. SetAsCompleted
 * sets the final status and a UTC CompletedTime before it raises SmsCompleted, so handlers already
 * see the completed state.
 */
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.SmsServiceLibrary.Core.Models.Api;
using GalriVio.SmsServiceLibrary.Core.Models.Dto;
using System;
using System.Text.Json.Serialization;

namespace GalriVio.Client.SmsServiceLibrary.Models.Entities
{
    public class SmsResultLocalEntity : IDbEntityObject
    {
        public string CloudId { get; set; }

        public SmsResultLocalStatus Status { get; set; }

        public string Message { get; set; }

        public int? SessionResultLocalId { get; set; }

        public string SessionResultCloudId { get; set; }

        public int? EventLocalId { get; set; }

        public string EventCloudId { get; set; }

        /// <summary>
        /// This is a public field, not a property. The code shown raises it only from
        /// SetAsCompleted.
        /// </summary>
        public EventHandler SmsCompleted;

        public SmsResultCode ResultCode { get; set; }

        public SmsSendRequest Request { get; set; }

        public DateTime CompletedTime { get; set; }

        /// <summary>
        /// Both flags are computed and marked JsonIgnore, so neither is serialized. A null or empty
        /// cloud id reads as false.
        /// </summary>
        [JsonIgnore] public bool IsEventCloudObjectExist => !string.IsNullOrEmpty(EventCloudId);

        [JsonIgnore] public bool IsSessionCloudObjectExist => !string.IsNullOrEmpty(SessionResultCloudId);

        public int LocalId { get; set; }

        public DateTime GeneratedTime { get; set; }

        public DateTime UpdatedTime { get; set; }

        public bool Deleted { get; set; }

        public SmsResultDto GetDtoModel()
        {
            // Only cloud-relevant fields are copied. LocalId, Status, EventLocalId,
            // SessionResultLocalId, CompletedTime, the timestamps and Deleted stay local.
            return new SmsResultDto
            {
                CloudId = CloudId,
                EventCloudId = EventCloudId,
                Message = Message,
                ResultCode = ResultCode,
                SessionResultCloudId = SessionResultCloudId,
                Request = Request
            };
        }

        internal void SetAsCompleted()
        {
            Status = SmsResultLocalStatus.Completed;
            CompletedTime = DateTime.UtcNow;

            SmsCompleted?.Invoke(this, EventArgs.Empty);
        }

        internal void SetParameters(SmsResultDto result)
        {
            CloudId = result.CloudId;
            Message = result.Message;
            Request = result.Request;
            ResultCode = result.ResultCode;

            UpdatedTime = DateTime.UtcNow;
        }
    }
}
