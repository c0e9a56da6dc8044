namespace CyreNex.Client.App.Services;

// Aging des créances clients : ventilation du solde impayé par tranche d'ancienneté.
public sealed record AgingReport(
    DateTime AsOf,
    List<AgingCustomerLine> Lines,
    decimal TotalCurrent, decimal Total1To30, decimal Total31To60, decimal Total61To90, decimal Total90Plus,
    decimal GrandTotal);
