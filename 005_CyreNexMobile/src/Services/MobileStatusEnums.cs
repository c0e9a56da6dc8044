// The mobile status and payment-method codes are the domain's enums (same names, same numbers).
global using MobileInvoiceStatusInt = CyreNex.Tenant.Domain.Entities.InvoiceStatus;
global using MobileQuoteStatusInt = CyreNex.Tenant.Domain.Entities.QuoteStatus;
global using MobilePOStatusInt = CyreNex.Tenant.Domain.Entities.PurchaseOrderStatus;
global using MobileVendorBillStatusInt = CyreNex.Tenant.Domain.Entities.VendorBillStatus;
global using MobilePaymentMethodInt = CyreNex.Tenant.Domain.Entities.PaymentMethod;
