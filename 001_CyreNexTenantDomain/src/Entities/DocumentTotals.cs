namespace CyreNex.Tenant.Domain.Entities;

/// <summary>
/// Totais apurados por documento (AUD-R-01 — fiscalidade dos itens/serviços):
/// subtotal dos itens, subtotal das taxas-serviço, subtotal, imposto/IVA e total.
/// </summary>
public readonly record struct DocumentTotals(
    decimal ItemsSubtotal,
    decimal FeesSubtotal,
    decimal Subtotal,
    decimal Tax,
    decimal Total);
