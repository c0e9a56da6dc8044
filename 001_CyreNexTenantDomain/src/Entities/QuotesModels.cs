/*
 * Sent is 1 in QuoteStatus but 0 in QuoteAcceptanceStatus, so an int cast between them shifts its
 * meaning.
 */
namespace CyreNex.Tenant.Domain.Entities;

public enum QuoteStatus { Draft = 0, Sent = 1, Accepted = 2, Declined = 3, Expired = 4, ConvertedToInvoice = 5 }

public enum QuoteAcceptanceStatus { Sent = 0, Viewed = 1, Accepted = 2, Declined = 3, Expired = 4, Cancelled = 5 }
