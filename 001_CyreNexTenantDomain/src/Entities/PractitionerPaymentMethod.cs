/*
 * Holds one practitioner's stored card: Stripe customer and payment method IDs, an optional Helcim
 * customer code and card token, the brand, last four digits and expiry, an active flag, and UTC
 * timestamps.
 */
using System;

namespace CyreNex.Tenant.Domain.Entities;

public sealed class PractitionerPaymentMethod
{
    public Guid Id { get; set; }

    public Guid PractitionerId { get; set; }

    /// <summary>
    /// ID du client Stripe (cus_...) associé au praticien.
    /// </summary>
    public string StripeCustomerId { get; set; } = "";

    public string StripePaymentMethodId { get; set; } = "";

    public string CardBrand { get; set; } = "";

    public string CardLast4 { get; set; } = "";

    public string? HelcimCustomerCode { get; set; }

    public string? HelcimCardToken { get; set; }

    /// <summary>
    /// Expiry month and year default to zero until set, and nothing here checks their range.
    /// </summary>
    public int CardExpMonth { get; set; }
    public int CardExpYear { get; set; }

    public bool IsActive { get; set; } = true;

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
}
