using CyreNex.Client.App.Converters;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Facture telle que le relevé de compte et sa visionneuse la listent.</summary>
public interface PdfInvoiceEntry
{
    string Number { get; }
    DateTime IssueDate { get; }
    DateTime DueDate { get; }
    decimal Total { get; }
    decimal Balance { get; }
}

/// <summary>Paiement tel que le relevé de compte et sa visionneuse le listent.</summary>
public interface PdfPaymentEntry
{
    DateTime PaymentDate { get; }
    decimal Amount { get; }
    string Method { get; }
    string InvoiceNumber { get; }
}

public sealed partial record Customer360InvoiceDto : PdfInvoiceEntry
{
    public Customer360InvoiceDto(Invoice i)
        : this(i.Id, i.Number, i.IssueDate, i.DueDate, i.Total, i.AmountPaid, i.BalanceDue, i.Status.ToString()) { }
}

/// <summary>Ligne de l'onglet Paiements de la fiche client : paiement saisi ou facture réglée avec un mode de remise.</summary>
public sealed partial record Customer360PaymentDto : PdfPaymentEntry
{
    public Customer360PaymentDto() : this(Guid.Empty, default, 0m, "", null, "") { }

    public Customer360PaymentDto(PaymentReceived p)
        : this(p.Id, p.Date, p.Amount, p.Method.ToQuoteString(), p.TransactionId, p.Invoice?.Number ?? "—")
    {
        Notes = p.Notes;
        InvoiceId = p.InvoiceId;
    }

    public string? Notes { get; init; }
    public Guid? InvoiceId { get; init; }
}

public sealed partial record Customer360CreditNoteDto
{
    public Customer360CreditNoteDto() : this(Guid.Empty, "", default, 0m, "", null, "") { }
}

public static class PaymentMethodExtensions
{
    /// <summary>Libellé français du mode de paiement, tel qu'imprimé sur les documents.</summary>
    public static string ToQuoteString(this PaymentMethod m) => EnumFrConverter.Libelle(m, nameof(PaymentMethod));
}
