/*
 * Holds one notification as a local database row: a server link, display fields, action target,
 * timestamps and an opaque metadata string. String fields default to empty or to fixed values, so
 * new rows never carry null there.
 */
using System;

using GalriVio.Client.LocalDatabaseLibrary.Interfaces;

namespace GalriVio.Client.NotificationLibrary.Models.Entities
{
    public class NotificationLocalEntity : IDbEntityObject
    {
        public int LocalId { get; set; }
        public DateTime GeneratedTime { get; set; }
        public DateTime UpdatedTime { get; set; }
        public bool Deleted { get; set; }

        // Server sync
        public string ServerId { get; set; } = string.Empty;

        // Display fields
        public string Kind { get; set; } = "system";
        public string Severity { get; set; } = "info";
        public string Title { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public string IconKey { get; set; } = string.Empty;
        public string DeepLinkUri { get; set; } = string.Empty;

        // Implicit action system
        public string ActionType { get; set; } = "None";
        public string? ActionUrl { get; set; }
        public string? ActionRoute { get; set; }

        // Timestamps
        public DateTime IssuedAtUtc { get; set; }
        /// <summary>
        /// NotificationDescriptor reports a pin only while this time is later than the current UTC
        /// time.
        /// </summary>
        public DateTime? PinnedUntilUtc { get; set; }

        /// <summary>
        /// NotificationDescriptor counts a notification as unread only while both of these are
        /// null.
        /// </summary>
        public DateTime? ReadAtUtc { get; set; }
        public DateTime? DismissedAtUtc { get; set; }

        // Ephemeral
        public string Priority { get; set; } = "Normal"; // "Normal" | "High"

        // Opaque meta blob
        public string MetadataJson { get; set; } = string.Empty;
    }
}
