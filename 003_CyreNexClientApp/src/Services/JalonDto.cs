using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Jalon — projection flattened for display.</summary>
public sealed record JalonDto(
    Guid Id, int Sequence, string Label, InstallmentKind Kind, decimal Percent, decimal Amount, DateTime DueDate,
    string Etat, string EtatFr,
    Guid? InvoiceId, string? InvoiceNumber, decimal? InvoiceTotal, InvoiceStatus? InvoiceStatus,
    decimal Paye, decimal Solde,
    DateTime? RappelAvantUtc, DateTime? RappelRetardUtc)
{
    public string Titre => $"{Sequence}. {Label}";

    public string DateTexte => DueDate.ToString("yyyy-MM-dd");

    /// <summary>Full amount of the instalment (its invoice total); falls back on its share.</summary>
    public string MontantTexte => InvoiceTotal is { } total ? $"{total:C2} (taxes comprises)" : Amount.ToString("C2");

    /// <summary>Secondary detail: the invoice and the status of the payment collected / outstanding.</summary>
    public string Detail => InvoiceNumber is { } no
        ? $"Facture {no} · payé {Paye:C2} · solde {Solde:C2}"
        : Paye > 0 ? $"Payé {Paye:C2} · solde {Solde:C2}" : Percent > 0 ? $"{Percent:0.##} % du total" : "";

    public bool AFacturer { get; init; }
    /// <summary>
    /// Relies on the exact state string, so a renamed state silently stops flagging overdue
    /// instalments.
    /// </summary>
    public bool EnRetard => Etat == "EnRetard";
}
