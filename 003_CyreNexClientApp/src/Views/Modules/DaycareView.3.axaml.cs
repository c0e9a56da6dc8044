/*
 * Builds one row of a daycare attendance table as an Avalonia control tree created in code. The
 * static builder creates a bottom-bordered Border around a six-column Grid and fills each column
 * with a TextBlock bound to properties of the row's data context. It reads resource brushes by
 * key, and it puts two mutually exclusive labels in one cell to show whether the row has an
 * incident. The caller receives the Border as the root of the row.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CyreNex.Client.App.Views.Modules;

public partial class DaycareView : UserControl
{
    private partial class XamlClosure_32
    {
        public static object Build_3(IServiceProvider serviceProvider)
        {
            // Only the bottom edge has thickness, so stacked rows are divided by a single line.
            var border = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(14, 10, 14, 10)
            };
            // The brush is looked up by key once the border is in the resource tree, and it
            // updates whenever that resource changes.
            border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("BorderBrush"));

            // The two star columns share the width left after the 390 fixed pixels. At 1000 px,
            // 610 is split 1.8:1.5, which gives about 333 px for the name and 277 px for the
            // notes.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("1.8*,110,100,100,80,1.5*")
            };
            border.Child = grid;

            var namePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(namePanel, 0);
            grid.Children.Add(namePanel);

            var nameText = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // The binding has no source, so it resolves against the inherited DataContext, which
            // is expected to expose Pet.
            nameText.Bind(TextBlock.TextProperty, new Binding("Pet.Name"));
            namePanel.Children.Add(nameText);

            var ownerText = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            ownerText.Bind(TextBlock.TextProperty, new Binding("Pet.OwnerName"));
            namePanel.Children.Add(ownerText);

            var dateText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(dateText, 1);
            dateText.Bind(TextBlock.TextProperty, new Binding("Date") { StringFormat = "{0:yyyy-MM-dd}" });
            grid.Children.Add(dateText);

            var arrivalText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("Consolas, monospace"),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(arrivalText, 2);
            // The same value is formatted twice, with the hh and mm specifiers, and the two parts
            // are joined with a colon.
            arrivalText.Bind(TextBlock.TextProperty, new Binding("ArrivalTime") { StringFormat = "{0:hh}:{0:mm}" });
            grid.Children.Add(arrivalText);

            var departureText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("Consolas, monospace"),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(departureText, 3);
            departureText.Bind(TextBlock.TextProperty, new Binding("DepartureTime") { StringFormat = "{0:hh}:{0:mm}" });
            grid.Children.Add(departureText);

            // A plain Panel stacks its children in the same cell, so only the label whose
            // visibility binding is true shows.
            var flagPanel = new Panel();
            Grid.SetColumn(flagPanel, 4);
            grid.Children.Add(flagPanel);

            var yesText = new TextBlock
            {
                Text = "Oui",
                Foreground = new ImmutableSolidColorBrush(0xFFE74C3C),
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            yesText.Bind(Visual.IsVisibleProperty, new Binding("HasIncident"));
            flagPanel.Children.Add(yesText);

            var noText = new TextBlock
            {
                Text = "Non",
                Foreground = new ImmutableSolidColorBrush(0xFF27AE60),
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // The leading "!" negates HasIncident, so exactly one of the two labels is visible at
            // a time.
            noText.Bind(Visual.IsVisibleProperty, new Binding("!HasIncident"));
            flagPanel.Children.Add(noText);

            var notesText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(notesText, 5);
            notesText.Bind(TextBlock.TextProperty, new Binding("Notes"));
            // Notes take the secondary text brush from resources instead of the default
            // foreground.
            notesText.Bind(TextBlock.ForegroundProperty, notesText.GetResourceObservable("TextSecondaryBrush"));
            grid.Children.Add(notesText);

            return border;
        }
    }
}
