using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views;

namespace CyreNex.Client.App.Views.Modules
{
    /// <summary>
    /// Ligne de facture affichée dans la carte de facture du POS.
    /// </summary>
    public sealed class BillLineRow
    {
        private readonly RestaurantBillLineDto _l;
        public BillLineRow(RestaurantBillLineDto l) { _l = l; }

        public string Description => _l.Description;

        /// <summary>Modificateurs de la ligne, ou chaîne vide.</summary>
        public string Detail => string.IsNullOrWhiteSpace(_l.Modifiers) ? "" : _l.Modifiers;
        /// <summary>
        /// Detail is never null, so this also covers whitespace-only modifiers being hidden.
        /// </summary>
        public bool HasDetail => Detail.Length > 0;

        /// <summary>Quantité : culture fixe fr-CA.</summary>
        private static readonly System.Globalization.CultureInfo Fr =
            System.Globalization.CultureInfo.GetCultureInfo("fr-CA");

        /// <summary>
        /// Uses fr-CA, so the decimal separator is a comma, and "0.##" drops trailing zeros: 2
        /// shows as "2", 1.5 as "1,5", 0.333 as "0,33".
        /// </summary>
        public string QtyText => _l.Quantity.ToString("0.##", Fr);
        public string PriceText => RestaurantFr.Money(_l.UnitPrice);
        /// <summary>
        /// Shows the line subtotal as given by the DTO; it is not recomputed from quantity times
        /// unit price here.
        /// </summary>
        public string AmountText => RestaurantFr.Money(_l.LineSubtotal);
    }
}
