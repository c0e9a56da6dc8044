/*
 * Code-behind for a salon services list: two click handlers pass add and delete requests to the
 * SalonViewModel held in DataContext, and CreateServiceRow builds one bordered grid row in code.
 * Each cell in that row binds by path to a service item's properties. The row expects a service
 * object as its inherited DataContext, and its delete button carries that same object in Tag for
 * OnDeleteService to read back. Both handlers do nothing when DataContext is not a SalonViewModel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Models;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.State;
using CyreNex.Client.App.ViewModels.Modules;
using Avalonia.Markup.Xaml;

namespace CyreNex.Client.App.Views.Modules
{
    public partial class SalonView : UserControl
    {
        public SalonView()
        {
            // Loads the paired markup; controls declared there exist only after this call returns.
            AvaloniaXamlLoader.Load(this);
        }

        // ---- Add service ----
        private void OnAddService(object? sender, RoutedEventArgs e)
        {
            // The pattern match makes the click a no-op while DataContext is unset or of another
            // type.
            if (DataContext is SalonViewModel vm)
                vm.AddServiceCommand.Execute(null);
        }

        private void OnDeleteService(object? sender, RoutedEventArgs e)
        {
            // Tag is filled by the empty binding in CreateServiceRow, so it holds the row's item;
            // if the sender is not a Button or the item is not a SalonServiceData, nothing is
            // deleted.
            if ((sender as Button)?.Tag is SalonServiceData svc
                && DataContext is SalonViewModel vm)
                vm.DeleteServiceCommand.Execute(svc);
        }

        // ---- Service row ----
        private Control CreateServiceRow()
        {
            var row = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(14, 0, 14, 0)
            };
            // If the key is missing the brush stays unset, and a resource that is not an IBrush
            // yields null, so the bottom divider line may not show.
            if (this.TryFindResource("BorderBrush", out var borderBrush))
                row.BorderBrush = borderBrush as IBrush;

            // Seven columns: fixed widths for code, duration, price and VAT, star sizing that
            // shares the remaining width 2 to 1.2 between name and category, and Auto for the
            // delete button; 320 px left over gives name 200 and category 120.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("130,2*,1.2*,100,110,120,Auto"),
                Height = 42
            };
            row.Child = grid;

            var code = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("Consolas, monospace"),
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // The binding resolves against the inherited DataContext, which is expected to be the
            // service item.
            code[!TextBlock.TextProperty] = new Binding("Code");
            Grid.SetColumn(code, 0);
            grid.Children.Add(code);

            var name = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            name[!TextBlock.TextProperty] = new Binding("Name");
            Grid.SetColumn(name, 1);
            grid.Children.Add(name);

            var category = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            category[!TextBlock.TextProperty] = new Binding("Category");
            if (this.TryFindResource("TextSecondaryBrush", out var secondaryBrush))
                category.Foreground = secondaryBrush as IBrush;
            Grid.SetColumn(category, 2);
            grid.Children.Add(category);

            var duration = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // 45 becomes "45 min".
            duration[!TextBlock.TextProperty] = new Binding("DurationMinutes") { StringFormat = "{0} min" };
            Grid.SetColumn(duration, 3);
            grid.Children.Add(duration);

            var price = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 12, 0),
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // C2 uses the current culture's currency format, so under en-US 25 becomes "$25.00".
            price[!TextBlock.TextProperty] = new Binding("Price") { StringFormat = "{0:C2}" };
            Grid.SetColumn(price, 4);
            grid.Children.Add(price);

            var vatRate = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 12, 0),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // The format drops trailing zeros: 19 shows "19 %", 7.5 shows "7.5 %" and 7.25 shows
            // "7.25 %".
            vatRate[!TextBlock.TextProperty] = new Binding("VatRate") { StringFormat = "{0:0.##} %" };
            Grid.SetColumn(vatRate, 5);
            grid.Children.Add(vatRate);

            var delete = new Button
            {
                Content = "🗑",
                Padding = new Thickness(8, 4, 8, 4),
                Margin = new Thickness(0, 0, 12, 0)
            };
            delete.Classes.Add("ghost");
            delete.Click += OnDeleteService;
            // A Binding with no path targets the DataContext itself, so Tag holds the whole item.
            delete[!Control.TagProperty] = new Binding();
            Grid.SetColumn(delete, 6);
            grid.Children.Add(delete);

            return row;
        }
    }
}
