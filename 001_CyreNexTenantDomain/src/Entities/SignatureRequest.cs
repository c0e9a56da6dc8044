/*
 * Holds one signature request's data: the document, the signer, a status, a timestamp for each
 * lifecycle step, and audit details such as address and user agent. It is a plain mutable class
 * with no logic, so nothing here ties the timestamps to the status.
 */
using System.Text.Json.Serialization;

namespace CyreNex.Tenant.Domain.Entities
{
    public sealed class SignatureRequest
    {
        public Guid Id { get; set; }
        public string DocumentName { get; set; } = "";
        public string DocumentPath { get; set; } = "";
        public string SignerName { get; set; } = "";
        public string SignerEmail { get; set; } = "";
        /// <summary>
        /// With no initializer, a new instance starts at the SignatureStatus value zero.
        /// </summary>
        public SignatureStatus Status { get; set; }
        /// <summary>
        /// Set when the object is constructed, so a value loaded later overwrites it.
        /// </summary>
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        public DateTime? SentAtUtc { get; set; }
        public DateTime? SignedAtUtc { get; set; }
        public string? SignatureImagePath { get; set; }
        public string? IpAddress { get; set; }
        public DateTime? ExpiresAtUtc { get; set; }
        public string? Notes { get; set; }
        public Guid? RequesterUserId { get; set; }

        public string? DocumentText { get; set; }
        public string? DocumentHash { get; set; }
        /// <summary>
        /// JsonIgnore keeps this hash out of System.Text.Json output and input.
        /// </summary>
        [JsonIgnore]
        public string? TokenHash { get; set; }
        public string? RequesterEmail { get; set; }
        public DateTime? ViewedAtUtc { get; set; }
        public DateTime? DeclinedAtUtc { get; set; }
        public DateTime? CancelledAtUtc { get; set; }
        public DateTime? ConsentAtUtc { get; set; }
        public string? DeclineReason { get; set; }
        public string? SignedName { get; set; }
        /// <summary>
        /// Like TokenHash, System.Text.Json skips this field in both directions.
        /// </summary>
        [JsonIgnore]
        public string? SignatureImageData { get; set; }
        public string? SignatureMode { get; set; }
        public string? UserAgent { get; set; }
        public string? ManualReason { get; set; }
        /// <summary>
        /// Starts at zero; nothing in this class increments it.
        /// </summary>
        public int SendCount { get; set; }
        public string? LastEmailError { get; set; }
    }
}
