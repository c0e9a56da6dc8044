namespace CyreNex.Shared.Ecommerce;

/// <summary>
/// Read-only audit row for a single (store, trigger) sync invocation.
/// </summary>
public sealed record EcommerceSyncRunDto(
    Guid Id,
    Guid StoreId,
    string StoreName,
    DateTime StartedAtUtc,
    DateTime? FinishedAtUtc,
    string Trigger,
    bool Success,
    int OrdersFetched,
    int OrdersCreated,
    int OrdersUpdated,
    int CustomersCreated,
    int InvoicesCreated,
    int PaymentsRecorded,
    int Warnings,
    string? ErrorMessage,
    int DurationMs,
    string? UserEmail);
