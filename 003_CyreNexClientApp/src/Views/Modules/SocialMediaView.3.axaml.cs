/*
 * Builds, in code, one bordered card row for a social media account: a four-column grid holding a
 * platform icon, a stacked name and platform label, a stats line, and a disconnect button. Every
 * text and the button's Tag are bound to properties of the DataContext the card inherits. Brushes
 * come from resources looked up on the root view first and then on the application. The button's
 * click goes to the root view's OnDeleteAccount.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CyreNex.Client.App.Views.Modules;

public partial class SocialMediaView : UserControl
{
    private partial class XamlClosure_74
    {
        public static object Build_3(IServiceProvider serviceProvider)
        {
            // If no root provider is available, or its root is not a SocialMediaView, root stays
            // null. Brush lookups then use only application resources, and no click handler is
            // attached.
            var rootProvider = serviceProvider.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider;
            var root = rootProvider?.RootObject as SocialMediaView;

            var border = new Border
            {
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(14),
                Background = new ImmutableSolidColorBrush(4294704381),
                CornerRadius = new CornerRadius(6),
                BorderBrush = FindBrush(root, "BorderBrush"),
                BorderThickness = new Thickness(1)
            };

            var grid = new Grid();
            // The icon column is fixed at 40 pixels, the two Auto columns size to their content,
            // and the star column takes what remains. For example, with 370 pixels inside the
            // padding and 150 for stats and button, the info panel gets 370 - 40 - 150 = 180.
            grid.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(40, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
            };
            border.Child = grid;

            var iconText = new TextBlock
            {
                FontSize = 22,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(iconText, 0);
            // The binding has no Source, so it resolves against the inherited DataContext.
            iconText.Bind(TextBlock.TextProperty, new Binding("PlatformIcon"));
            grid.Children.Add(iconText);

            var infoPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 2
            };
            Grid.SetColumn(infoPanel, 1);
            grid.Children.Add(infoPanel);

            var nameText = new TextBlock
            {
                FontWeight = FontWeight.SemiBold
            };
            nameText.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
            infoPanel.Children.Add(nameText);

            var platformText = new TextBlock
            {
                FontSize = 11,
                Foreground = FindBrush(root, "TextSecondaryBrush")
            };
            platformText.Bind(TextBlock.TextProperty, new Binding("PlatformLabel"));
            infoPanel.Children.Add(platformText);

            var statsText = new TextBlock
            {
                FontSize = 11,
                Foreground = FindBrush(root, "TextSecondaryBrush"),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 14, 0)
            };
            Grid.SetColumn(statsText, 2);
            statsText.Bind(TextBlock.TextProperty, new Binding("StatsLabel"));
            grid.Children.Add(statsText);

            var deleteButton = new Button
            {
                Content = "🗑 Déconnecter"
            };
            Grid.SetColumn(deleteButton, 3);
            deleteButton.Classes.Add("ghost");
            // The Tag carries the account Id, so the shared handler can tell from the sender which
            // account was clicked.
            deleteButton.Bind(Control.TagProperty, new Binding("Id"));
            if (root != null)
            {
                deleteButton.AddHandler(
                    Button.ClickEvent,
                    new EventHandler<RoutedEventArgs>(root.OnDeleteAccount),
                    RoutingStrategies.Direct | RoutingStrategies.Bubble);
            }
            grid.Children.Add(deleteButton);

            return border;
        }

        private static IBrush? FindBrush(SocialMediaView? root, string key)
        {
            // Returns null when the key is missing or the resource is not a brush, which leaves
            // that property unset.
            object? value = root?.FindResource(key) ?? Application.Current?.FindResource(key);
            return value as IBrush;
        }
    }
}
