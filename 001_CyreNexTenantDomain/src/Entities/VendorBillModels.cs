/*
 * Every set starts at 0, so Draft, Draft and Matched are the values unset fields hold.
 */
namespace CyreNex.Tenant.Domain.Entities;

public enum PurchaseOrderStatus { Draft = 0, Sent = 1, PartiallyReceived = 2, Received = 3, Cancelled = 4 }

public enum RequisitionStatus { Draft = 0, Submitted = 1, Approved = 2, Rejected = 3, Converted = 4 }

public enum MatchStatus { Matched = 0, Variance = 1, Overridden = 2 }
