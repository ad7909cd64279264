using System;
using System.Net;
using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.TelemetryLibrary.Core.Models
{
    /// <summary>Request body for POST /telemetry/funnelevent. High-frequency PWA funnel milestone.</summary>
    public class FunnelEventRequest
    {
        /// <summary>Registered milestone name (see FunnelEventNames).</summary>
        public string Event { get; set; } = string.Empty;

        /// <summary>Client-side time the milestone occurred.</summary>
        public DateTime OccurredAtUtc { get; set; }

        /// <summary>Optional event cloudId, for events tied to a specific event (first_ai_generation_*).</summary>
        public string? EventCloudId { get; set; }

        /// <summary>Optional short controlled bucket, e.g. a FunnelAiFailure value.</summary>
        public string? Detail { get; set; }
    }

    /// <summary>Response from POST /telemetry/funnelevent.</summary>
    public class FunnelEventResponse : ApiResponse
    {
        /// <summary>
        /// The parameterless constructor lets a serializer build the response before it fills in
        /// the properties; Recorded starts false.
        /// </summary>
        public FunnelEventResponse() : base() { }

        /// <summary>
        /// This constructor never sets Recorded, so a success status alone does not mean the event
        /// was stored. Assign Recorded separately.
        /// </summary>
        public FunnelEventResponse(bool success, HttpStatusCode httpStatusCode, DateTime dtStart, string message = "")
            : base(success, httpStatusCode, dtStart, message)
        {
        }

        /// <summary>True when the event was recorded.</summary>
        public bool Recorded { get; set; }
    }
}
