/*
 * Holds a PDF's file name and bytes. For a client statement, EnrichFor360 also attaches the
 * customer and the invoices, payments and credit notes it covers; until then, Customer is null and
 * the lists are empty.
 */
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views;

/// <summary>Un PDF à montrer ou enregistrer ; pour un relevé client, les pièces qu'il reprend.</summary>
public sealed class PdfViewModel(string fileName, byte[] bytes)
{
    public string FileName { get; } = fileName;
    public byte[] Bytes { get; } = bytes;
    public Customer? Customer { get; private set; }
    public List<PdfInvoiceEntry> Invoices { get; private set; } = new();
    public List<PdfPaymentEntry> Payments { get; private set; } = new();
    public List<CreditRefund> CreditNotes { get; private set; } = new();

    /// <summary>
    /// Replaces all four together; the lists are kept by reference, not copied.
    /// </summary>
    public void EnrichFor360(List<PdfInvoiceEntry> invoices, List<PdfPaymentEntry> payments, List<CreditRefund> creditNotes, Customer customer)
    {
        Invoices = invoices;
        Payments = payments;
        CreditNotes = creditNotes;
        Customer = customer;
    }
}
