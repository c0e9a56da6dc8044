/*
 * Read-only records describing a customer deposit and its application to an invoice, as shown on
 * the workstation. Computed properties turn the raw amounts and enums into French display text and
 * status flags.
 */
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Un dépôt ou acompte reçu d'un client, tel qu'exposé au poste de travail.</summary>
public sealed record DepositDto(
    Guid Id,
    string Number,
    Guid CustomerId,
    string CustomerName,
    Guid? QuoteId,
    DepositKind Kind,
    DateTime ReceivedDate,
    PaymentMethod Method,
    string Reference,
    decimal Amount,
    decimal Subtotal,
    decimal GstAmount,
    decimal QstAmount,
    decimal AppliedAmount,
    decimal Remaining,
    DepositStatus Status,
    string Notes)
{
    /// <summary>
    /// Any kind other than RefundableDeposit is labelled "acompte".
    /// </summary>
    public string Libelle => $"{Number} · {ReceivedDate:yyyy-MM-dd} · {(Kind == DepositKind.RefundableDeposit ? "dépôt remboursable" : "acompte")}";

    /// <summary>
    /// Only refundable deposits skip the tax breakdown. Amounts use the current culture's currency
    /// format.
    /// </summary>
    public string Detail => Kind == DepositKind.RefundableDeposit
        ? "Aucune taxe à l'encaissement"
        : $"Hors taxes {Subtotal:C2} · TPS {GstAmount:C2} · TVQ {QstAmount:C2}";

    /// <summary>
    /// The default arm catches every unlisted status, so any new status would also read
    /// "Remboursé".
    /// </summary>
    public string StatutFr => Status switch
    {
        DepositStatus.Received => "Disponible",
        DepositStatus.PartiallyApplied => "Partiellement imputé",
        DepositStatus.Applied => "Imputé",
        _ => "Remboursé"
    };

    public string SoldeTexte => $"{Remaining:C2} restant sur {Amount:C2}";

    public bool Disponible => Status is DepositStatus.Received or DepositStatus.PartiallyApplied;
    /// <summary>
    /// Refundable only while untouched: a PartiallyApplied deposit is Disponible but not
    /// Remboursable.
    /// </summary>
    public bool Remboursable => Status == DepositStatus.Received;
}

/// <summary>Une imputation d'un dépôt sur une facture.</summary>
public sealed record DepositApplicationDto(
    Guid Id,
    Guid DepositId,
    string DepositNumber,
    Guid InvoiceId,
    string InvoiceNumber,
    DateTime AppliedDate,
    decimal Amount)
{
    public string Libelle => $"{DepositNumber} · {AppliedDate:yyyy-MM-dd}";
}
