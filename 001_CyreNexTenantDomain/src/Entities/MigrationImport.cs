
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Migration import job (CSV/XLSX) into accounting: job status and summary of what
/// was found (preview) and what was imported.
/// </summary>
public sealed class MigrationImportJob
{
    /// <summary>
    /// One row per uploaded file; issues found in it link back through MigrationImportIssue.JobId.
    /// </summary>
    public Guid Id { get; set; }
    public string OriginalFileName { get; set; } = "";
    /// <summary>
    /// Storage location of the uploaded file, kept apart from the name it was uploaded with.
    /// </summary>
    public string FileStoragePath { get; set; } = "";
    public ImportSourceSoftware Source { get; set; }
    /// <summary>
    /// Status and counts change as the job moves through preview, validation and import.
    /// </summary>
    public ImportJobStatus Status { get; set; }
    public long FileSizeBytes { get; set; }
    public string CreatedByEmail { get; set; } = "";
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>Entity being imported (client, supplier, invoice, account, etc.).</summary>
    public MigrationEntityKind EntityKind { get; set; }
    /// <summary>Detected file format: csv, txt or xlsx.</summary>
    public string FileFormat { get; set; } = "";
    /// <summary>Separator for CSV/TXT.</summary>
    public char? Separator { get; set; }
    /// <summary>Sheet name for Excel; empty for CSV.</summary>
    public string? SheetName { get; set; }
    /// <summary>Columns detected in the file, in order.</summary>
    public string? DetectedColumnsJson { get; set; }
    /// <summary>Saved mapping `source → internal`.</summary>
    public string? ColumnMappingJson { get; set; }
    /// <summary>Import options, as JSON.</summary>
    public string? OptionsJson { get; set; }
    /// <summary>
    /// When true, the first row is read as column names rather than data.
    /// </summary>
    public bool HasHeader { get; set; } = true;
    /// <summary>Date format declared/detected: `JJ/MM/AAAA`, `MM/JJ/AAAA`, `AAAA-MM-JJ` or `auto`.</summary>
    public string DateFormat { get; set; } = "auto";

    /// <summary>Total number of rows detected in the file.</summary>
    public int RowsTotal { get; set; }
    /// <summary>Rows that passed validation and are ready for import.</summary>
    public int RowsValid { get; set; }
    /// <summary>Rows that failed validation.</summary>
    public int RowsInvalid { get; set; }
    /// <summary>
    /// Rows skipped are counted apart from valid and invalid rows.
    /// </summary>
    public int RowsSkipped { get; set; }
    /// <summary>Last validation run at UTC.</summary>
    public DateTime? ValidatedAtUtc { get; set; }
    /// <summary>
    /// The Found counters come from the preview; the Imported counters below are set by the import,
    /// so they can differ.
    /// </summary>
    public int CustomersFound { get; set; }
    public int VendorsFound { get; set; }
    public int InvoicesFound { get; set; }
    public int AccountsFound { get; set; }
    public int ProductsFound { get; set; }
    /// <summary>Invoice lines detected.</summary>
    public int InvoiceLinesFound { get; set; }
    public int TransactionsFound { get; set; }
    /// <summary>
    /// An imported count below its found count means some rows were not brought in.
    /// </summary>
    public int CustomersImported { get; set; }
    public int VendorsImported { get; set; }
    public int InvoicesImported { get; set; }
    public int AccountsImported { get; set; }
    public int ProductsImported { get; set; }
    /// <summary>Invoice lines actually imported.</summary>
    public int InvoiceLinesImported { get; set; }
    /// <summary>Preview JSON.</summary>
    public string? PreviewJson { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Null while the job has not finished.
    /// </summary>
    public DateTime? CompletedAtUtc { get; set; }
}

/// <summary>
/// Validation issue found during an import job: row number, severity and message.
/// </summary>
public sealed class MigrationImportIssue
{
    public Guid Id { get; set; }
    /// <summary>
    /// Foreign key to MigrationImportJob.Id.
    /// </summary>
    public Guid JobId { get; set; }
    /// <summary>
    /// Row number in the source file, so the user can find the line.
    /// </summary>
    public int RowNumber { get; set; }
    /// <summary>Internal field related to the issue (e.g. "email", "amount").</summary>
    public string? Field { get; set; }
    /// <summary>Original value in the source file.</summary>
    public string? RawValue { get; set; }
    /// <summary>`error` or `warning`.</summary>
    public string Severity { get; set; } = "error";
    public string Message { get; set; } = "";
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}
