namespace CyreNex.Mobile.Services;

/// <summary>
/// Generic result wrapper for CRUD operations.
/// </summary>
public sealed record CrudResult<T>(bool Success, T Data, string? Error)
{
    /// <summary>Creates a successful result with data.</summary>
    public static CrudResult<T> Ok(T data) => new(true, data, null);

    /// <summary>Creates a failed result with an error message.</summary>
    public static CrudResult<T> Fail(string error) => new(false, default!, error);
}
