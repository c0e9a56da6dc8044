/*
 * Each set starts at 0, so Draft, Percent and Planned are what unset fields hold.
 */
namespace CyreNex.Tenant.Domain.Entities;

public enum InvoiceStatus { Draft = 0, Sent = 1, PartiallyPaid = 2, Paid = 3, Overdue = 4, Cancelled = 5 }

public enum InstallmentKind { Percent = 0, FixedAmount = 1, Balance = 2 }

public enum InstallmentStatus { Planned = 0, Invoiced = 1, Cancelled = 2 }
