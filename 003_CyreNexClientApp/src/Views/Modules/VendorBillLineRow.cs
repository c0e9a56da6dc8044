using System.ComponentModel;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Ligne de facture fournisseur en saisie : la quantité ou le prix modifié recalcule le total de la ligne,
/// le signale à l'affichage, puis prévient la facture (taxes et totaux).
/// </summary>
public sealed class VendorBillLineRow : INotifyPropertyChanged
{
    private readonly Action _modifiee;

    public VendorBillLineRow(VendorBillLine line, Action modifiee)
    {
        Line = line;
        _modifiee = modifiee;
    }

    public VendorBillLine Line { get; }
    public event PropertyChangedEventHandler? PropertyChanged;

    public string Description { get => Line.Description; set => Line.Description = value ?? ""; }
    public decimal Quantity { get => Line.Quantity; set { Line.Quantity = value; Recalculer(); } }
    public decimal UnitPrice { get => Line.UnitPrice; set { Line.UnitPrice = value; Recalculer(); } }
    public string Total => Line.LineTotal.ToString("C2");

    private void Recalculer()
    {
        Line.LineTotal = Math.Round(Line.Quantity * Line.UnitPrice, 2, MidpointRounding.AwayFromZero);
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Total)));
        _modifiee();
    }
}
