/*
 * Builds the visual for one status row in code: a bordered three-column grid whose text blocks
 * bind to Name, Type and StatusText on the row's data context. The service provider argument is
 * ignored.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

public partial class RestaurantView : UserControl
{
    private partial class RowTemplates
    {
        public static object StatusRow(System.IServiceProvider _)
        {
            var nameText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.SemiBold,
                [!TextBlock.TextProperty] = new Binding("Name")
            };
            Grid.SetColumn(nameText, 0);

            var typeText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                [!TextBlock.TextProperty] = new Binding("Type")
            };
            Grid.SetColumn(typeText, 1);

            var statusText = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("StatusText"),
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.Bold
            };
            Grid.SetColumn(statusText, 2);

            // Name takes 1.2 shares of the leftover width, Type a fixed 50 units, and status one
            // share. For example, a 270-unit grid leaves 220 units, so name gets 120 and status
            // gets 100.
            var border = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(14, 8, 14, 8),
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("1.2*,50,*"),
                    Children = { nameText, typeText, statusText }
                }
            };
            // Binding to the resource observable, rather than reading the brush once, lets the
            // bottom divider follow changes to the BorderBrush resource.
            border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("BorderBrush"));

            return border;
        }
    }
}
