/*
 * Builds in code the visual for one entry row: a grid of eight columns with a bottom border, text
 * cells bound by property path to the row's data context, and a delete button wired to
 * SupprimerEntree_Click. CreateCell makes each bound, trimmed text cell, so BuildEntryRow only
 * chooses paths, columns and styling.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CyreNex.Client.App.Views.Modules;

public partial class CcqView : UserControl
{
    private Control BuildEntryRow()
    {
        var row = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(0, 10, 0, 10)
        };
        // Uses the theme's BorderBrush resource when it is found. If the resource is missing or is
        // not a brush, the border has no brush and is not drawn.
        if (this.TryFindResource("BorderBrush", out var borderBrush))
            row.BorderBrush = borderBrush as IBrush;

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("96,2*,2*,56,56,100,100,50")
        };
        row.Child = grid;

        grid.Children.Add(CreateCell("WorkDateText", 0));
        grid.Children.Add(CreateCell("EmployeeName", 1));
        grid.Children.Add(CreateCell("TradeName", 2));
        grid.Children.Add(CreateCell("RegularHoursText", 3, HorizontalAlignment.Right));
        grid.Children.Add(CreateCell("OvertimeHoursText", 4, HorizontalAlignment.Right));

        var grossPay = CreateCell("GrossPayText", 5, HorizontalAlignment.Right);
        grossPay.FontWeight = FontWeight.SemiBold;
        grid.Children.Add(grossPay);

        var contribution = CreateCell("CcqContributionText", 6, HorizontalAlignment.Right);
        contribution.Foreground = new ImmutableSolidColorBrush(0xFF2E86DE);
        contribution.FontWeight = FontWeight.SemiBold;
        grid.Children.Add(contribution);

        var deleteButton = new Button
        {
            Content = "🗑",
            Padding = new Thickness(6, 2, 6, 2)
        };
        Grid.SetColumn(deleteButton, 7);
        deleteButton.Classes.Add("ghost");
        // The button's Tag holds the bound entry's Id, so the shared click handler receives that
        // row's Id through the sender.
        deleteButton.Bind(Control.TagProperty, new Binding("Id"));
        deleteButton.Click += SupprimerEntree_Click;
        grid.Children.Add(deleteButton);

        return row;
    }

    /// <summary>
    /// Leaving out horizontalAlignment keeps the TextBlock's default alignment. The numeric columns
    /// pass Right.
    /// </summary>
    private static TextBlock CreateCell(string path, int column, HorizontalAlignment? horizontalAlignment = null)
    {
        var cell = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(cell, column);
        cell.Bind(TextBlock.TextProperty, new Binding(path));
        if (horizontalAlignment.HasValue)
            cell.HorizontalAlignment = horizontalAlignment.Value;
        return cell;
    }
}
