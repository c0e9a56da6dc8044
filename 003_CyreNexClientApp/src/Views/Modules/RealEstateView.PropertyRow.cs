/*
 * Builds the visual template for one property row in the real-estate list: a bordered seven-column
 * grid whose text cells and delete button bind to fields of the row's data context. Build creates
 * the cells through CreateCell and places each in its column. When a view is given, Build also
 * takes the border brush from the view's resources and sends delete clicks to the view's handler.
 * With a null view, the row still renders, but without a border brush or a delete handler.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Client.App.Services;


namespace CyreNex.Client.App.Views.Modules;

public partial class RealEstateView : UserControl
{
    private static partial class PropertyRowTemplate
    {
        public static Control Build(RealEstateView view)
        {
            // The top edge is left out, so rows stacked one under another draw a single dividing
            // line rather than a doubled one.
            var border = new Border
            {
                Padding = new Thickness(12, 8, 12, 8),
                BorderThickness = new Thickness(1, 0, 1, 1)
            };
            // If the view is null or the resource is missing, the border keeps no brush.
            if (view != null && view.TryFindResource("BorderBrush", out var borderBrush))
            {
                border.BorderBrush = borderBrush as IBrush;
            }

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("100,*,130,180,70,110,80")
            };
            border.Child = grid;

            var codeText = CreateCell("Code", 0);
            grid.Children.Add(codeText);

            var nameText = CreateCell("Name", 1);
            nameText.FontWeight = FontWeight.SemiBold;
            nameText.TextTrimming = TextTrimming.CharacterEllipsis;
            grid.Children.Add(nameText);

            var typeText = CreateCell("TypeText", 2);
            grid.Children.Add(typeText);

            var addressText = CreateCell("AddressText", 3);
            addressText.TextTrimming = TextTrimming.CharacterEllipsis;
            grid.Children.Add(addressText);

            var unitCountText = CreateCell("UnitCount", 4);
            unitCountText.HorizontalAlignment = HorizontalAlignment.Right;
            unitCountText.Margin = new Thickness(0, 0, 12, 0);
            grid.Children.Add(unitCountText);

            var taxText = CreateCell("AnnualPropertyTaxText", 5);
            taxText.HorizontalAlignment = HorizontalAlignment.Right;
            taxText.Margin = new Thickness(0, 0, 12, 0);
            grid.Children.Add(taxText);

            // The Tag is bound to the row's Id, so the id of the property to delete travels with
            // the button.
            var deleteButton = new Button
            {
                Content = "🗑",
                [!Control.TagProperty] = new Binding("Id"),
                Padding = new Thickness(6, 2, 6, 2),
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 12, 0)
            };
            Grid.SetColumn(deleteButton, 6);
            deleteButton.Classes.Add("ghost");
            ToolTip.SetTip(deleteButton, "Supprimer la propriété (impossible si baux existants)");
            if (view != null)
            {
                // The handler is attached only when a view exists.
                deleteButton.AddHandler(Button.ClickEvent, new EventHandler<RoutedEventArgs>(view.OnDeleteProperty), RoutingStrategies.Direct | RoutingStrategies.Bubble);
            }
            grid.Children.Add(deleteButton);

            return border;
        }

        private static TextBlock CreateCell(string bindingPath, int column)
        {
            // The binding path is resolved against the DataContext of the row holding this cell.
            var textBlock = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding(bindingPath),
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(textBlock, column);
            return textBlock;
        }
    }
}
