// ── VendorBillsView.cs ─────────────────────────────────────────────────────────
// Factures fournisseurs
// ──────────────────────────────────────────────────────────────────────────────
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

// ── Code-behind ────────────────────────────────────────────────────────────────

public partial class VendorBillsView : UserControl
{
    // ----------------------------------------------------------------
    // Bill line row
    // ----------------------------------------------------------------
    private Control BuildLineRow(object? line, INameScope scope)
    {
        // Only a 1 px bottom border is drawn, so stacked rows show a separator between them; if
        // the "BorderBrush" resource is missing or is not a brush, the cast gives null and no line
        // appears.
        var row = new Border
        {
            BorderBrush = this.FindResource("BorderBrush") as IBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
        };

        // The description column takes whatever width is left after the fixed 64+100+100+34 = 298
        // px, so a 900 px row leaves it 602 px; the Grid.SetColumn indices 0 to 4 below must
        // follow this order.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("6*,64,100,100,34"),
            Height = 46,
        };
        row.Child = grid;

        // Description
        var descriptionBox = new TextBox
        {
            Margin = new Thickness(8, 6, 8, 6),
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            FontSize = 13,
            VerticalContentAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            PlaceholderText = "Description du service ou produit…",
        };
        // The row height is fixed at 46 px, so after the 6 px top and bottom margins the wrapping
        // description has 34 px of height to fit in.
        Grid.SetColumn(descriptionBox, 0);
        // No Source is set, so the binding resolves against the DataContext this row inherits;
        // TwoWay sends typed text back to Description.
        descriptionBox.Bind(TextBox.TextProperty, new Binding("Description") { Mode = BindingMode.TwoWay });
        grid.Children.Add(descriptionBox);

        // Quantity
        var quantityBox = new TextBox
        {
            Margin = new Thickness(2, 6, 2, 6),
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            FontSize = 13,
            TextAlignment = TextAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(quantityBox, 1);
        // TwoWay converts between the text and the Quantity value, so edits reach the source,
        // which a line total can then follow.
        quantityBox.Bind(TextBox.TextProperty, new Binding("Quantity") { Mode = BindingMode.TwoWay });
        grid.Children.Add(quantityBox);

        // Unit price
        var unitPriceBox = new TextBox
        {
            Margin = new Thickness(2, 6, 2, 6),
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            FontSize = 13,
            TextAlignment = TextAlignment.Right,
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(unitPriceBox, 2);
        unitPriceBox.Bind(TextBox.TextProperty, new Binding("UnitPrice") { Mode = BindingMode.TwoWay });
        grid.Children.Add(unitPriceBox);

        // Line total
        var totalText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 0, 10, 0),
            FontWeight = FontWeight.Bold,
            FontSize = 13,
            Foreground = this.FindResource("BrandPrimaryBrush") as IBrush,
        };
        Grid.SetColumn(totalText, 3);
        // The default one-way mode keeps the total read-only here; it refreshes only when the
        // source raises a change notification for Total.
        totalText.Bind(TextBlock.TextProperty, new Binding("Total"));
        grid.Children.Add(totalText);

        // Remove line
        var removeButton = new Button
        {
            Content = "✕",
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Foreground = this.FindResource("DangerBrush") as IBrush,
            FontSize = 14,
            Padding = new Thickness(6, 4, 6, 4),
        };
        Grid.SetColumn(removeButton, 4);
        // The same handler is attached to each row's button; the sender it receives is the button
        // of the clicked row.
        removeButton.Click += OnRemoveLine;
        grid.Children.Add(removeButton);

        // The bordered wrapper is returned rather than the grid, so the separator line goes
        // wherever the caller places the row.
        return row;
    }
}
