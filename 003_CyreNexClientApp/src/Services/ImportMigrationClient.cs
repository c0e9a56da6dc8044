namespace CyreNex.Client.App.Services;

/// <summary>Les cases à cocher de l'écran de reprise de données.</summary>
public sealed record MigrationOptionsInfo(
    bool CreateMissingCustomers,
    bool ComputeTaxes,
    bool SkipInvalid,
    bool UpdateExisting,
    bool AlreadyDeclaredElsewhere = false);

/// <summary>
/// One expected import field; Required marks columns a row must supply, and Example shows the
/// expected value format.
/// </summary>
public sealed record MigrationFieldInfo(
    string Key, string LabelFr, bool Required, string Example);

/// <summary>
/// One problem found in an import row; RawValue is null when no source value applies.
/// </summary>
public sealed record MigrationIssueInfo(
    int RowNumber, string Severity, string Field, string Message, string? RawValue);
