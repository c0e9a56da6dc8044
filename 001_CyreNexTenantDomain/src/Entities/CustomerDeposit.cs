using System;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Dépôt — argent encaissé d'un client SANS facture encore émise (par exemple
/// un acompte avant les travaux). Total = Subtotal + GstAmount + QstAmount.
/// <see cref="Remaining"/> = ce qui reste applicable sur des factures.
/// </summary>
public sealed class CustomerDeposit
{
    public Guid Id { get; set; }

    public Guid CustomerId { get; set; }
    public Customer Customer { get; set; } = null!;

    /// <summary>Devis d'origine du dépôt, s'il y en a un.</summary>
    public Guid? QuoteId { get; set; }

    public DepositKind Kind { get; set; }

    /// <summary>Numéro séquentiel propre aux dépôts (DEP-2026-000001), pas un numéro de facture.</summary>
    public string Number { get; set; } = "";

    public DateTime ReceivedDate { get; set; }

    public PaymentMethod Method { get; set; } = PaymentMethod.Cheque;

    /// <summary>Chèque n°, référence de virement, etc.</summary>
    public string? Reference { get; set; }

    /// <summary>Montant TOTAL encaissé (TTC).</summary>
    public decimal Amount { get; set; }

    /// <summary>
    /// Subtotal, GstAmount and QstAmount are expected to add up to Amount.
    /// </summary>
    public decimal Subtotal { get; set; }
    public decimal GstAmount { get; set; }
    public decimal QstAmount { get; set; }

    /// <summary>Part déjà appliquée à des factures (TTC).</summary>
    public decimal AppliedAmount { get; set; }

    /// <summary><see cref="Amount"/> moins <see cref="AppliedAmount"/> — le
    /// crédit disponible du client.</summary>
    public decimal Remaining => Amount - AppliedAmount;

    /// <summary>
    /// Status is set independently of Remaining and is not derived from it.
    /// </summary>
    public DepositStatus Status { get; set; }

    public string? Notes { get; set; }

    public string? CreatedByEmail { get; set; }

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
