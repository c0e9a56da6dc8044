namespace CyreNex.Mobile.Models;

/// <summary>A saved invoice model: its lines and whether Quebec taxes apply.</summary>
public sealed record InvoiceTemplate(Guid Id, string Name, string Description, List<InvoiceTemplateLine> Lines, bool ApplyQcTaxes);

public sealed record InvoiceTemplateLine(string Description, decimal Quantity, decimal UnitPrice);
