/*
 * Builds in code the row template for daycare entries. Each item becomes a bordered grid of seven
 * text cells. Every cell binds by property name to the item's data context, so any object that
 * exposes those properties can be shown. CreateCell makes each cell and sets its column and
 * binding, and AlignRight gives the numeric columns their layout.
 */
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views;
using CyreNex.Shared.Contracts.Products;
using CyreNex.Shared.Contracts.Sales;
using CyreNex.Shared.Contracts.Pos;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

public partial class DaycareView : UserControl
{
    /// <summary>
    /// One static template is shared. Its factory ignores both arguments and calls BuildEntryRow
    /// each time, so every row it renders gets its own control tree.
    /// </summary>
    private static readonly FuncDataTemplate<object> EntryRowTemplate = new((_, _) => BuildEntryRow());

    private static Control BuildEntryRow()
    {
        var border = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(14, 10, 14, 10)
        };
        // Only a bottom border is drawn. Its brush is bound to the "BorderBrush" resource, so it
        // is resolved from the tree the row lands in and follows that resource when it changes.
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("BorderBrush"));

        // The two star columns split the leftover width 1.6 to 1.4. The five pixel columns take a
        // fixed 560 in all (110 + 140 + 80 + 110 + 120).
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1.6, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(110, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1.4, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(140, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(80, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(110, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(120, GridUnitType.Pixel))
            }
        };

        var name = CreateCell(0, "ChildName");
        name.FontWeight = FontWeight.SemiBold;

        var date = CreateCell(1, "Date", "{0:yyyy-MM-dd}");

        var description = CreateCell(2, "Description");

        var reference = CreateCell(3, "Reference");
        reference.FontFamily = new FontFamily("Consolas, monospace");
        reference.FontSize = 12;

        var quantity = CreateCell(4, "Quantity");
        AlignRight(quantity);

        // "C2" formats through the binding using the current culture's currency, so 12.5 becomes
        // "$12.50" under en-US.
        var unitPrice = CreateCell(5, "UnitPrice", "{0:C2}");
        AlignRight(unitPrice);

        var amount = CreateCell(6, "Amount", "{0:C2}");
        AlignRight(amount);
        amount.FontWeight = FontWeight.Bold;

        // The order of adding does not decide placement, because CreateCell has already set each
        // cell's column.
        grid.Children.Add(name);
        grid.Children.Add(date);
        grid.Children.Add(description);
        grid.Children.Add(reference);
        grid.Children.Add(quantity);
        grid.Children.Add(unitPrice);
        grid.Children.Add(amount);

        border.Child = grid;
        return border;
    }

    private static TextBlock CreateCell(int column, string path, string? format = null)
    {
        var textBlock = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(textBlock, column);

        var binding = new Binding(path);
        if (format is not null)
            binding.StringFormat = format;
        textBlock.Bind(TextBlock.TextProperty, binding);

        return textBlock;
    }

    /// <summary>
    /// The 12-pixel right margin keeps right-aligned figures from touching the next column.
    /// </summary>
    private static void AlignRight(TextBlock textBlock)
    {
        textBlock.HorizontalAlignment = HorizontalAlignment.Right;
        textBlock.Margin = new Thickness(0, 0, 12, 0);
    }
}
