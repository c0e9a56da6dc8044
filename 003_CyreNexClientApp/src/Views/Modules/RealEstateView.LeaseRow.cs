/*
 * Builds one lease row as a bordered nine-column grid whose cells bind by path to the row's data
 * context, so one builder serves every lease item. A local helper creates and places each bound
 * text cell, and the last column holds a button that hands the lease Id to OnTerminateLease.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

public partial class RealEstateView : UserControl
{

    // ---- Ligne de bail : numéro, bien, unité, locataire, loyer, dates,
    // statut, puis un bouton pour clôturer / résilier le bail.
    private Control BuildLeaseRow()
    {
        var row = new Border
        {
            Padding = new Thickness(12, 8),
            BorderBrush = this.FindResource("BorderBrush") as IBrush,
            BorderThickness = new Thickness(1, 0, 1, 1)
        };

        // Seven columns have fixed widths; the two star columns (property and tenant) share the
        // leftover width equally, which is why those cells are trimmed.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("110,*,70,*,100,90,90,90,80") };
        row.Child = grid;

        TextBlock cell(int column, string path, bool trim = false)
        {
            var text = new TextBlock { FontSize = 13, VerticalAlignment = VerticalAlignment.Center };
            // The binding has no source, so it resolves against the row's DataContext once one is
            // set.
            text.Bind(TextBlock.TextProperty, new Binding(path));
            if (trim) text.TextTrimming = TextTrimming.CharacterEllipsis;
            Grid.SetColumn(text, column);
            grid.Children.Add(text);
            return text;
        }

        cell(0, "Number");
        cell(1, "PropertyName", trim: true);
        cell(2, "UnitLabel");
        cell(3, "TenantName", trim: true);

        var rent = cell(4, "MonthlyRentText");
        rent.FontWeight = FontWeight.SemiBold;
        rent.HorizontalAlignment = HorizontalAlignment.Right;
        rent.Margin = new Thickness(0, 0, 12, 0);

        cell(5, "StartDateText");
        cell(6, "EndDateText");

        var status = cell(7, "StatusText");
        status.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));

        var terminate = new Button
        {
            Content = "⏹",
            Padding = new Thickness(6, 2, 6, 2),
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 0, 12, 0)
        };
        // The Tag carries the lease Id so the shared click handler can tell which lease was
        // clicked.
        terminate.Bind(Control.TagProperty, new Binding("Id"));
        terminate.Classes.Add("ghost");
        ToolTip.SetTip(terminate, "Clôturer / résilier le bail");
        terminate.Click += OnTerminateLease;
        Grid.SetColumn(terminate, 8);
        grid.Children.Add(terminate);

        return row;
    }

}
