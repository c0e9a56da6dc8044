using System.Net.Http.Json;
using System.Text.Json;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Binary logo content travels as Base64 text inside JSON, which is a third larger, so a 300-byte
/// file becomes 400 characters.
/// </summary>
public sealed record LogoUploadRequest(string Base64Content, string FileExtension);
public sealed record LogoUploadResult(string Path, long SizeBytes);

/// <summary>
/// One line of an asset-depreciation run: the asset and the amount
/// booked for it.
/// </summary>
public sealed record DepreciationRunLine(
    Guid? AssetId,
    string? AssetNumber,
    string Name,
    decimal Amount);

/// <summary>
/// Per-entity row-count summary of a tenant's main data. Counts only — not bytes.
/// </summary>
public sealed record BackupStats(
    int Customers,
    int Vendors,
    int Invoices,
    int Quotes,
    int PurchaseOrders,
    int VendorBills,
    int Products,
    int Accounts,
    int JournalEntries,
    int Tasks,
    int BankTransactions,
    int TimeEntries,
    int Expenses,
    int Leads,
    int Employees,
    int FixedAssets);
