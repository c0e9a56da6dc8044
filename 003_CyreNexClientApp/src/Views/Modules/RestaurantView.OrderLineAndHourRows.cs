/*
 * Builds, in code, the row controls for two restaurant lists: invoice lines and an hourly summary.
 * Each factory lays out a Grid, adds TextBlocks whose Text is bound by property path to the row's
 * data context, and wraps the grid in a padded Border with only a bottom rule. Brushes are looked
 * up in application resources when the row is built. If there is no application or no matching
 * brush, the brush is left null.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CyreNex.Client.App.Views.Modules;

public partial class RestaurantView : UserControl
{
    private partial class RowTemplates
    {
        // Zeile einer Rechnungsposition: Name, Menge und Beträge
        public static object OrderLineRow(IServiceProvider serviceProvider)
        {
            // The name column gets twice the width of each of the four amount columns, and
            // quantity stays at 60 px. With 600 px left over, the name gets 200 and each amount
            // gets 100.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("2*,60,*,*,*,*") };

            var name = Cell(0, "Name", null);
            name.FontWeight = FontWeight.SemiBold;
            // An ellipsis keeps long names from pushing into the quantity column.
            name.TextTrimming = TextTrimming.CharacterEllipsis;
            grid.Children.Add(name);

            grid.Children.Add(Cell(1, "Quantity", null));

            grid.Children.Add(AmountCell(2, "UnitPrice"));

            var discount = AmountCell(3, "Discount");
            discount.Foreground = new ImmutableSolidColorBrush(0xFF27AE60);
            grid.Children.Add(discount);

            var total = AmountCell(4, "Total");
            total.FontWeight = FontWeight.Bold;
            grid.Children.Add(total);

            var tax = AmountCell(5, "Tax");
            tax.Foreground = FindResource("TextSecondaryBrush") as IBrush;
            grid.Children.Add(tax);

            return new Border
            {
                BorderBrush = FindResource("BorderBrush") as IBrush,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(14, 8, 14, 8),
                Child = grid
            };

            static TextBlock AmountCell(int column, string path)
            {
                // C2 renders the value as currency with two decimals, so 12.5 becomes 12.50 with
                // the culture's symbol.
                var cell = Cell(column, path, "{0:C2}");
                // The right margin keeps right-aligned amounts off the next column's text.
                cell.Margin = new Thickness(0, 0, 10, 0);
                cell.HorizontalAlignment = HorizontalAlignment.Right;
                return cell;
            }

            static TextBlock Cell(int column, string path, string? format)
            {
                var cell = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                // The path is resolved against the DataContext the row inherits. A null format
                // leaves the value's default text.
                cell.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = format });
                Grid.SetColumn(cell, column);
                return cell;
            }

            // Only application-level resources are searched, not this view's own resources.
            static object? FindResource(string key) =>
                Application.Current is { } app && app.TryFindResource(key, out var value) ? value : null;
        }

        // Zeile der Stundenübersicht: Stunde, Anzahl und Umsatz
        public static object HourRow(IServiceProvider serviceProvider)
        {
            // Hour and count have fixed widths, and revenue takes all remaining width.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("70,60,*") };

            // The format pads single-digit hours, so 7 shows as "07 h". The monospace font keeps
            // the digits aligned from row to row.
            var hour = Cell(0, "Hour", "{0:00} h");
            hour.FontFamily = new FontFamily("Consolas, monospace");
            hour.FontWeight = FontWeight.SemiBold;
            grid.Children.Add(hour);

            grid.Children.Add(Cell(1, "Count", null));

            var revenue = Cell(2, "Revenue", "{0:C2}");
            revenue.Margin = new Thickness(0, 0, 10, 0);
            revenue.HorizontalAlignment = HorizontalAlignment.Right;
            revenue.FontWeight = FontWeight.Bold;
            grid.Children.Add(revenue);

            return new Border
            {
                BorderBrush = FindResource("BorderBrush") as IBrush,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(14, 8, 14, 8),
                Child = grid
            };

            // Local functions are scoped to their method, so this copy mirrors the one in
            // OrderLineRow.
            static TextBlock Cell(int column, string path, string? format)
            {
                var cell = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                cell.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = format });
                Grid.SetColumn(cell, column);
                return cell;
            }

            static object? FindResource(string key) =>
                Application.Current is { } app && app.TryFindResource(key, out var value) ? value : null;
        }
    }
}
