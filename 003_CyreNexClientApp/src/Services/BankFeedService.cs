/*
 * Immutable records that carry bank-feed data: a transaction list with balances, reconcile and CSV
 * import requests, import results, and invoice or vendor-bill match candidates.
 */
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

public sealed record VendorSubtotalDto(string VendorName, decimal Subtotal);

public sealed record BankTransactionListResponse(
    List<BankTransaction> Transactions,
    decimal BankBalance,
    decimal ReconciledBalance,
    int UnreconciledCount);

/// <summary>
/// Both ids are nullable, and nothing in this record requires exactly one of them to be set.
/// </summary>
public sealed record ReconcileRequest(Guid? InvoiceId, Guid? VendorBillId);

public sealed record CsvImportRequest(string CsvContent);
public sealed record BankImportResult(int Imported, int Skipped, string BatchId);

public sealed record InvoiceMatch(Guid Id, string Number, string Customer, DateTime Date, decimal Balance);
public sealed record VendorBillMatch(Guid Id, string Number, string Vendor, DateTime Date, decimal Balance);
