/*
 * Plain records for the booking, real-estate and restaurant screens. Each has a Guid id and keeps
 * its status as a display string; a lease's End is nullable, so a lease may have no end date.
 */
namespace CyreNex.Mobile.Services;

public sealed record BookingInboxItem(Guid Id, string Code, string CustomerName, DateTime StartUtc, string Status, decimal Amount);

public sealed record RealEstateProperty(Guid Id, string Address, string City, int Units, decimal MonthlyRent);

public sealed record RealEstateLease(Guid Id, string TenantName, string PropertyAddress, DateTime Start, DateTime? End, decimal Rent, string Status);

public sealed record RestaurantTable(Guid Id, string Name, int Seats, string Status);

public sealed record RestaurantOrder(Guid Id, string TableName, decimal Total, string Status, DateTime OpenedAt);
