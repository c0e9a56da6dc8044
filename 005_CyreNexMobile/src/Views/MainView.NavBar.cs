/*
 * Builds the main view's bottom navigation bar in code and sends its taps to the view model held
 * in DataContext. BuildNavBar places four buttons in equal grid columns. Each button's caption
 * colour is bound to a boolean view-model property through BoolToActiveColor, so the active
 * section stands out. The click handlers switch the view model's section, and the customers and
 * invoices handlers also start loading their lists.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CyreNex.Mobile.ViewModels;

namespace CyreNex.Mobile.Views
{
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }

        private void OnNavCustomersClick(object? sender, RoutedEventArgs e)
        {
            // The handlers do nothing when DataContext is not a MainViewModel, so a tap before the
            // view model is assigned is ignored.
            if (DataContext is MainViewModel vm)
            {
                vm.GoToCustomers();
                // The load starts without being awaited, so the handler returns at once, and the
                // section has already switched when loading begins.
                _ = LoadCustomersAsync();
            }
        }

        private void OnNavInvoicesClick(object? sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel vm)
            {
                vm.GoToInvoices();
                _ = LoadInvoicesAsync();
            }
        }

        private void OnNavDashClick(object? sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel vm)
                vm.GoToDashboard();
        }

        private void OnNavMoreClick(object? sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel vm)
                vm.GoToMore();
        }

        private Border BuildNavBar()
        {
            var navBar = new Border
            {
                Background = new ImmutableSolidColorBrush(Colors.White),
                BorderBrush = new ImmutableSolidColorBrush(Color.Parse("#D6DCE3")),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(0, 6, 0, 8)
            };
            // Hides the whole bar while IsLoginActive is true, because BoolConverters.Not inverts
            // the bound value.
            navBar.Bind(Visual.IsVisibleProperty, new Binding("IsLoginActive") { Converter = BoolConverters.Not });

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*,*,*")
            };
            grid.Children.Add(CreateNavButton(0, "📊", "Tableau", "IsDashboardActive", OnNavDashClick));
            grid.Children.Add(CreateNavButton(1, "👥", "Clients", "IsCustomersActive", OnNavCustomersClick));
            grid.Children.Add(CreateNavButton(2, "🧾", "Factures", "IsInvoicesActive", OnNavInvoicesClick));
            grid.Children.Add(CreateNavButton(3, "⋯", "Plus", "IsMoreActive", OnNavMoreClick));

            navBar.Child = grid;
            return navBar;
        }

        /// <summary>
        /// activeProperty is a binding path resolved against the button's inherited DataContext, so
        /// it must name a boolean view-model property for the caption colour to follow the active
        /// section.
        /// </summary>
        private static Button CreateNavButton(int column, string icon, string label, string activeProperty, EventHandler<RoutedEventArgs> onClick)
        {
            var button = new Button();
            Grid.SetColumn(button, column);
            // The navbar style class lets stylesheets target these buttons apart from other
            // buttons.
            button.Classes.Add("navbar");
            button.Click += onClick;

            var content = new StackPanel();
            content.Children.Add(new TextBlock
            {
                Text = icon,
                FontSize = 20,
                HorizontalAlignment = HorizontalAlignment.Center
            });

            var caption = new TextBlock
            {
                Text = label,
                FontSize = 10,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            caption.Bind(TextBlock.ForegroundProperty, new Binding(activeProperty) { Converter = BoolToActiveColor.Instance });
            content.Children.Add(caption);

            button.Content = content;
            return button;
        }
    }
}
