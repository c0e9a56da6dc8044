/*
 * Builds the control tree for one row of a depreciation schedule: a border drawing a bottom rule
 * around a six-column grid of text blocks. Each text block binds by path to a property of the
 * row's data context, so the same tree shows any row object that exposes those names. No data
 * context is set here, so the bindings resolve against whatever context the returned control
 * inherits or is given.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CyreNex.Client.App.Views.Modules
{
    public partial class DepreciationView : UserControl
    {
        /// <summary>
        /// Static and returns a fresh tree on each call, so rows never share controls.
        /// </summary>
        private static Control BuildScheduleRow()
        {
            var border = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1)
            };
            // Binding to the resource observable, rather than assigning once, lets the rule follow
            // changes to the "BorderBrush" resource. The lookup starts at the border, so the
            // resource is found once the row sits in a tree that defines it.
            border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("BorderBrush"));

            // The five fixed columns total 150*4+160 = 760 pixels, and the star column takes
            // whatever width is left. If the row is narrower than 760 pixels, the note column gets
            // none.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(150, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(150, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(150, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(150, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(160, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star))
                },
                Height = 34
            };
            border.Child = grid;

            var period = new TextBlock
            {
                Margin = new Thickness(14, 0, 14, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            period.Bind(TextBlock.TextProperty, new Binding("Period"));
            Grid.SetColumn(period, 0);
            grid.Children.Add(period);

            // The numeric columns align right with a 12-pixel right margin so figures line up on
            // their right edges. Period and note instead use symmetric 14-pixel margins.
            var opening = new TextBlock
            {
                Margin = new Thickness(0, 0, 12, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            opening.Bind(TextBlock.TextProperty, new Binding("OpeningValue"));
            Grid.SetColumn(opening, 1);
            grid.Children.Add(opening);

            var depreciation = new TextBlock
            {
                Margin = new Thickness(0, 0, 12, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new ImmutableSolidColorBrush(0xFFE67E22)
            };
            depreciation.Bind(TextBlock.TextProperty, new Binding("Depreciation"));
            Grid.SetColumn(depreciation, 2);
            grid.Children.Add(depreciation);

            var accumulated = new TextBlock
            {
                Margin = new Thickness(0, 0, 12, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            accumulated.Bind(TextBlock.TextProperty, new Binding("AccumulatedDepreciation"));
            Grid.SetColumn(accumulated, 3);
            grid.Children.Add(accumulated);

            var closing = new TextBlock
            {
                Margin = new Thickness(0, 0, 12, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.SemiBold
            };
            closing.Bind(TextBlock.TextProperty, new Binding("ClosingValue"));
            Grid.SetColumn(closing, 4);
            grid.Children.Add(closing);

            var note = new TextBlock
            {
                Margin = new Thickness(14, 0, 14, 0),
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            note.Bind(TextBlock.TextProperty, new Binding("Note"));
            // The note's colour also comes from the data, so each row can colour its own note.
            note.Bind(TextBlock.ForegroundProperty, new Binding("NoteBrush"));
            Grid.SetColumn(note, 5);
            grid.Children.Add(note);

            // Returning the border rather than the grid keeps the bottom rule as part of each row.
            return border;
        }
    }
}
