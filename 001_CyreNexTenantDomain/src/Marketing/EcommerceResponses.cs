using CyreNex.Shared.Ecommerce;

namespace CyreNex.Tenant.Domain.Marketing;

/// <summary>GET ecommerce/stores : { items }.</summary>
public sealed record EcommerceStoresResponse(IReadOnlyList<EcommerceStoreDto> Items);

/// <summary>GET ecommerce/orders[?storeId=] : { items }.</summary>
public sealed record EcommerceOrdersResponse(IReadOnlyList<EcommerceOrderDto> Items);

/// <summary>GET ecommerce/runs?limit=[&amp;storeId=] : { total, items }.</summary>
public sealed record EcommerceRunsResponse(int Total, IReadOnlyList<EcommerceSyncRunDto> Items);

/// <summary>Résumé d'une synchronisation lancée à la main (POST ecommerce/stores/{id}/sync) : Status vaut « success » ou « failed ».</summary>
public sealed record EcommerceRunDetailDto(Guid Id, string Status, int ImportedCount, int UpdatedCount, int ErrorCount, string? ErrorMessage);
