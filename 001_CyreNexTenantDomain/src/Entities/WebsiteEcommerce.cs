/*
 * Entity classes for importing orders from connected online stores. A store row holds the
 * connection, the sync schedule and the sync position. Orders, customer links and sync runs each
 * point back to that store by StoreId plus a Store navigation. Orders own their lines through
 * Lines, with each line pointing back by OrderId. An order may also be tied to a local Customer
 * and Invoice through nullable ids. The classes carry only properties and their default values.
 */
using CyreNex.Tenant.Domain.Entities;
using System.ComponentModel.DataAnnotations;

namespace CyreNex.Tenant.Domain.Entities;

/// <summary>An online store connected for order import.</summary>
public sealed class EcommerceStore
{
    public Guid Id { get; set; }
    public EcommerceProvider Provider { get; set; }
    public string StoreUrl { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>
    /// Both credentials are nullable strings meant to hold encrypted text; nothing in this class
    /// encrypts or decrypts them.
    /// </summary>
    public string? EncryptedAccessToken { get; set; }
    public string? EncryptedApiSecret { get; set; }
    public string? CredentialHint { get; set; }
    public string? AccountLabel { get; set; }
    public string? ExternalLocationId { get; set; }
    public bool IsTestMode { get; set; }
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// A new store starts active, with automatic sync on and a 6-hour interval; SyncIntervalHours
    /// is a plain int with no range check here, so this class accepts zero or negative values.
    /// </summary>
    public bool AutoSyncEnabled { get; set; } = true;
    public int SyncIntervalHours { get; set; } = 6;
    public DateTime? LastSyncedAtUtc { get; set; }
    public bool AutoCreateCustomers { get; set; } = true;
    public bool AutoCreateInvoices { get; set; }
    /// <summary>
    /// SyncSinceUtc, LastExternalUpdatedAtUtc and LastExternalCursor are separate nullable markers
    /// of import position; all begin null for a new store.
    /// </summary>
    public DateTime? SyncSinceUtc { get; set; }
    public DateTime? LastExternalUpdatedAtUtc { get; set; }
    public string? LastExternalCursor { get; set; }
    public EcommerceSyncStatus LastSyncStatus { get; set; }
    public string? LastSyncError { get; set; }
    public int OrdersImported { get; set; }
    /// <summary>
    /// Both timestamps take DateTime.UtcNow when the object is constructed, not when it is saved,
    /// and nothing in this class refreshes UpdatedAtUtc.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
    public string? UpdatedByEmail { get; set; }
}

/// <summary>An order imported from a connected online store.</summary>
public sealed class EcommerceOrder
{
    public Guid Id { get; set; }
    public Guid StoreId { get; set; }
    /// <summary>
    /// The null! initializer leaves this navigation null until it is assigned or loaded; StoreId
    /// carries the key on its own.
    /// </summary>
    public EcommerceStore Store { get; set; } = null!;
    public string ExternalOrderId { get; set; } = "";
    public string? ExternalOrderNumber { get; set; }
    public string? ExternalCustomerId { get; set; }
    /// <summary>
    /// CustomerId and InvoiceId are nullable, so an imported order can exist with no matching local
    /// customer or invoice.
    /// </summary>
    public Guid? CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public string? CustomerName { get; set; }
    public string CustomerEmail { get; set; } = "";
    public DateTime OrderDate { get; set; }
    public decimal Subtotal { get; set; }
    public decimal Discount { get; set; }
    public decimal Tax { get; set; }
    public decimal Shipping { get; set; }
    public decimal Total { get; set; }
    /// <summary>
    /// Currency defaults to CAD; the amounts are plain decimals, and no rule here ties Total to
    /// Subtotal, Discount, Tax and Shipping.
    /// </summary>
    public string Currency { get; set; } = "CAD";
    public EcommerceOrderStatus Status { get; set; }
    public string? FinancialStatus { get; set; }
    public string? FulfillmentStatus { get; set; }
    public Guid? InvoiceId { get; set; }
    public Invoice? Invoice { get; set; }
    public string? Items { get; set; }
    public DateTime? ExternalUpdatedAtUtc { get; set; }
    public DateTime ImportedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? PaidAtUtc { get; set; }
    public string? PaymentReference { get; set; }
    /// <summary>
    /// Holds the id of an EcommerceSyncRun, with no navigation property to it.
    /// </summary>
    public Guid? LastSyncRunId { get; set; }
    /// <summary>
    /// Warnings is free text here, while EcommerceSyncRun.Warnings is an int count.
    /// </summary>
    public string? Warnings { get; set; }
    public ICollection<EcommerceOrderLine> Lines { get; set; } = [];
}

public sealed class EcommerceOrderLine
{
    public Guid Id { get; set; }
    public Guid OrderId { get; set; }
    public EcommerceOrder Order { get; set; } = null!;
    public string? ExternalLineId { get; set; }
    public string? Sku { get; set; }
    public string Title { get; set; } = "";
    /// <summary>
    /// Quantity defaults to 1, so a line built without setting it counts as one unit.
    /// </summary>
    public decimal Quantity { get; set; } = 1;
    public decimal UnitPrice { get; set; }
    public decimal Discount { get; set; }
    public decimal LineSubtotal { get; set; }
    public decimal LineTax { get; set; }
    public string? TaxTitles { get; set; }
    /// <summary>
    /// Shipping charges can appear as ordinary order lines marked by this flag.
    /// </summary>
    public bool IsShipping { get; set; }
    public Guid? ProductId { get; set; }
}

public sealed class EcommerceCustomerLink
{
    public Guid Id { get; set; }
    public Guid StoreId { get; set; }
    public EcommerceStore Store { get; set; } = null!;
    /// <summary>
    /// Maps one external customer key within a store to a local Customer; unlike on the order,
    /// CustomerId here is not nullable.
    /// </summary>
    public string ExternalCustomerKey { get; set; } = "";
    public string? Email { get; set; }
    public Guid CustomerId { get; set; }
    public Customer Customer { get; set; } = null!;
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class EcommerceSyncRun
{
    public Guid Id { get; set; }
    public Guid StoreId { get; set; }
    public EcommerceStore Store { get; set; } = null!;
    public DateTime StartedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? FinishedAtUtc { get; set; }
    /// <summary>
    /// A new run has Success false, FinishedAtUtc null and every counter at zero, so an unfinished
    /// run reads as unsuccessful.
    /// </summary>
    public EcommerceSyncTrigger Trigger { get; set; }
    public bool Success { get; set; }
    public int OrdersFetched { get; set; }
    public int OrdersCreated { get; set; }
    public int OrdersUpdated { get; set; }
    public int CustomersCreated { get; set; }
    public int InvoicesCreated { get; set; }
    public int PaymentsRecorded { get; set; }
    public int Warnings { get; set; }
    public string? ErrorMessage { get; set; }
    public int DurationMs { get; set; }
    public string? UserEmail { get; set; }
}
