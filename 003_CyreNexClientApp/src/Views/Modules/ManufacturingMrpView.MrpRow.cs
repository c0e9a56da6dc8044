/*
 * Builds one MRP row in code: a border with a bottom rule around a four-column grid whose text
 * blocks bind to Name, ProduceKeyUpc, Price and BomMathCheckRms on the row's data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

public partial class ManufacturingMrpView : UserControl
{
    private Control BuildMrpRow()
    {
        var border = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        // If the resource is missing, or is not a brush, the border gets no brush and its bottom
        // rule is not drawn.
        if (this.TryFindResource("BorderBrush", out var borderBrush))
        {
            border.BorderBrush = borderBrush as IBrush;
        }

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("180,*,160,140"),
            Height = 40
        };
        border.Child = grid;

        var nameText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Name"),
            Margin = new Thickness(14, 0, 14, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily("Consolas, monospace")
        };
        Grid.SetColumn(nameText, 0);
        grid.Children.Add(nameText);

        var keyText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("ProduceKeyUpc"),
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(keyText, 1);
        grid.Children.Add(keyText);

        var priceText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Price") { StringFormat = "{0:C2}" },
            Margin = new Thickness(0, 0, 12, 0),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(priceText, 2);
        grid.Children.Add(priceText);

        var checkText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("BomMathCheckRms") { StringFormat = "{0:0.##}" },
            Margin = new Thickness(0, 0, 14, 0),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(checkText, 3);
        grid.Children.Add(checkText);

        // The border is returned rather than the grid, so the bottom rule stays part of the row.
        return border;
    }
}
