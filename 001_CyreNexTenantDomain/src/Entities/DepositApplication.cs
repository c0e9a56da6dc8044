using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Application partielle OU complète d'un <see cref="CustomerDeposit"/> sur UNE facture —
/// UNE LIGNE = UN MONTANT CONSOMMÉ, ventilé en sous-total et taxes.
/// </summary>
public sealed class DepositApplication
{
    public Guid Id { get; set; }

    public Guid DepositId { get; set; }
    public CustomerDeposit Deposit { get; set; } = null!;

    /// <summary>
    /// Several rows can link one deposit to several invoices, or one invoice to several deposits.
    /// </summary>
    public Guid InvoiceId { get; set; }
    public Invoice Invoice { get; set; } = null!;

    public DateTime AppliedDate { get; set; }

    /// <summary>
    /// The amount is tax-included and should equal Subtotal plus GstAmount plus QstAmount. It is
    /// also added to the deposit's AppliedAmount.
    /// </summary>
    public decimal Amount { get; set; }
    public decimal Subtotal { get; set; }
    public decimal GstAmount { get; set; }

    public decimal QstAmount { get; set; }
    public string? CreatedByEmail { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
