/*
 * Holds one migration job's state as a positional record: the uploaded file's details, the column
 * mapping and options, row counts by outcome, per-entity found and imported tallies, timestamps,
 * and the detected columns and preview rows.
 */
using System.Net.Http.Json;
using System.Text.Json;
using CyreNex.Tenant.Domain;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Record equality compares Mapping and the list members by reference, so two jobs whose
/// collections hold identical contents in separate instances are not equal.
/// </summary>
public sealed record MigrationJobInfo(
    Guid Id,
    string Source,
    string EntityKind,
    string Status,
    string OriginalFileName,
    long FileSizeBytes,
    string FileFormat,
    bool HasHeader,
    string? SheetName,
    string? DateFormat,
    int RowsTotal,
    int RowsValid,
    int RowsInvalid,
    int RowsSkipped,
    int ErrorCount,
    int WarningCount,
    int CustomersFound,
    int VendorsFound,
    int ProductsFound,
    int InvoicesFound,
    int InvoiceLinesFound,
    int AccountsFound,
    int CustomersImported,
    int VendorsImported,
    int ProductsImported,
    int InvoicesImported,
    int InvoiceLinesImported,
    int AccountsImported,
    string? ErrorMessage,
    string? CreatedByEmail,
    DateTime CreatedAtUtc,
    DateTime? CompletedAtUtc,
    DateTime? ValidatedAtUtc,
    Dictionary<string, string> Mapping,
    MigrationOptionsInfo Options,
    List<string> DetectedColumns,
    List<string[]> Preview,
    List<MigrationFieldInfo> TargetFields,
    List<string> Sheets,
    List<string> Notes);
