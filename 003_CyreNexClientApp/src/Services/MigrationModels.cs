/*
 * Records for a data migration: a column mapping with parsing options, and the validation row
 * counts, first issues and job info.
 */
using CyreNex.Tenant.Domain;

namespace CyreNex.Client.App.Services;

public sealed record MigrationMappingBody(
    Dictionary<string, string> Mapping,
    MigrationOptionsInfo Options,
    string? DateFormat,
    bool? HasHeader,
    string? SheetName);

/// <summary>
/// Row counts arrive as separate totals, and FirstIssues holds a list of issues.
/// </summary>
public sealed record MigrationValidationInfo(
    int RowsTotal,
    int RowsValid,
    int RowsInvalid,
    int RowsSkipped,
    int Errors,
    int Warnings,
    List<MigrationIssueInfo> FirstIssues,
    MigrationJobInfo Job);
