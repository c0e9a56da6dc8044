/*
 * Builds one row of a manufacturing order list in code. The row is a bottom-bordered grid with
 * nine columns of text bound to properties of the row's data context. It also holds a
 * right-aligned panel of action buttons. Each button carries the row's data item in its Tag and
 * appears only when its bound flag is true.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

public partial class ManufacturingMrpView : UserControl
{
    /// <summary>
    /// The row stores no values itself; every binding resolves against whatever DataContext the row
    /// is given.
    /// </summary>
    private Border BuildOrderRow()
    {
        var row = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        // If the resource is missing or is not a brush, the cast yields null and no separator line
        // is drawn.
        row.BorderBrush = this.FindResource("BorderBrush") as IBrush;

        // Nine definitions match column indices 0 to 8 used below; only the star column, holding
        // the product, stretches with the available width.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("130,*,100,100,100,110,130,130,240"),
            Height = 42,
        };
        row.Child = grid;

        // Shared helper for the text columns; it returns the TextBlock so each caller can add its
        // own styling.
        TextBlock AddText(int column, string path)
        {
            var text = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(text, column);
            text.Bind(TextBlock.TextProperty, new Binding(path));
            grid.Children.Add(text);
            return text;
        }

        var number = AddText(0, "Number");
        number.Margin = new Thickness(14, 0, 14, 0);
        number.FontFamily = new FontFamily("Consolas, monospace");

        var product = AddText(1, "ProductText");
        product.FontWeight = FontWeight.SemiBold;
        product.TextTrimming = TextTrimming.CharacterEllipsis;

        var quantity = AddText(2, "PlannedText");
        quantity.Margin = new Thickness(0, 0, 10, 0);
        quantity.HorizontalAlignment = HorizontalAlignment.Right;

        var produced = AddText(3, "ProducedText");
        produced.Margin = new Thickness(0, 0, 10, 0);
        produced.HorizontalAlignment = HorizontalAlignment.Right;

        var status = AddText(4, "StatusFr");
        status.FontWeight = FontWeight.SemiBold;
        status.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));

        AddText(5, "ScheduledText");
        AddText(6, "StartedText");
        AddText(7, "EndedText");

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0),
        };
        Grid.SetColumn(actions, 8);
        grid.Children.Add(actions);

        void AddAction(string styleClass, string content, string visiblePath, EventHandler<RoutedEventArgs> handler)
        {
            var button = new Button
            {
                Content = content,
                Padding = new Thickness(8, 4, 8, 4),
            };
            button.Classes.Add(styleClass);
            button.Click += handler;
            // A path-less Binding sets Tag to the DataContext itself, so a click handler can reach
            // the row's order through the sending button.
            button.Bind(Control.TagProperty, new Binding());
            // A hidden button takes no space in the StackPanel, so the visible buttons stay packed
            // to the right.
            button.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
            actions.Children.Add(button);
        }

        AddAction("ghost", "▶ Démarrer", "CanStart", OnStartOrder);
        AddAction("primary", "✓ Terminer", "CanComplete", OnCompleteOrder);
        AddAction("ghost", "✕ Annuler", "CanCancel", OnCancelOrder);

        return row;
    }
}
