/*
 * Builds, in code rather than markup, the row template that displays one dashboard action item.
 * ActionItemTemplate creates the template once and hands out the same instance after that. Each
 * time the template is applied it calls BuildActionItem, which returns a bordered four-column row
 * whose content comes from reflection bindings against the item's properties. The arrow button in
 * the last column reports clicks to OnActionItemClick.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;

namespace CyreNex.Client.App.Views.Modules;

public partial class DashboardView : UserControl
{
    private FuncDataTemplate<object>? _actionItemTemplate;

    /// <summary>
    /// The factory ignores both arguments it receives, so every row is built the same way; the item
    /// reaches the controls only as their inherited DataContext, through the bindings.
    /// </summary>
    public FuncDataTemplate<object> ActionItemTemplate =>
        _actionItemTemplate ??= new FuncDataTemplate<object>((_, _) => BuildActionItem());

    private Control BuildActionItem()
    {
        // The ! indexer binds Tag to the item's NavigateTo value instead of setting a fixed value,
        // so the clicked button itself holds that item's value when the handler runs.
        var navigateButton = new Button
        {
            [Avalonia.Controls.Grid.ColumnProperty] = 3,
            Content = "→",
            [!Avalonia.Controls.Control.TagProperty] = new Avalonia.Data.ReflectionBinding("NavigateTo"),
            Padding = new Avalonia.Thickness(14, 6, 14, 6),
            FontSize = 14,
            FontWeight = Avalonia.Media.FontWeight.Bold
        };
        // Registering for both Direct and Bubble routes means the handler runs for the button's
        // Click whether it is raised on the button directly or bubbles up to it.
        navigateButton.AddHandler(Avalonia.Controls.Button.ClickEvent, OnActionItemClick,
            RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // Background and border brush are bound too, so each item supplies its own colours rather
        // than sharing one style.
        return new Border
        {
            [!Border.BackgroundProperty] = new Avalonia.Data.ReflectionBinding("Background"),
            CornerRadius = new Avalonia.CornerRadius(6, 6, 6, 6),
            Padding = new Avalonia.Thickness(12, 10, 12, 10),
            Margin = new Avalonia.Thickness(0, 0, 0, 6),
            [!Border.BorderBrushProperty] = new Avalonia.Data.ReflectionBinding("BorderColor"),
            BorderThickness = new Avalonia.Thickness(1, 1, 1, 1),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
                Children =
                {
                    new TextBlock
                    {
                        // With columns Auto,*,Auto,Auto, the icon, amount and button size to their
                        // content, and the title stack in column 1 takes whatever width is left.
                        [Avalonia.Controls.Grid.ColumnProperty] = 0,
                        [!TextBlock.TextProperty] = new Avalonia.Data.ReflectionBinding("Icon"),
                        FontSize = 20,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        Margin = new Avalonia.Thickness(0, 0, 12, 0)
                    },
                    new StackPanel
                    {
                        [Avalonia.Controls.Grid.ColumnProperty] = 1,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        Children =
                        {
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Avalonia.Data.ReflectionBinding("Title"),
                                FontSize = 13,
                                FontWeight = Avalonia.Media.FontWeight.SemiBold
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Avalonia.Data.ReflectionBinding("Detail"),
                                FontSize = 11,
                                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#5A6675"))
                            }
                        }
                    },
                    new TextBlock
                    {
                        [Avalonia.Controls.Grid.ColumnProperty] = 2,
                        [!TextBlock.TextProperty] = new Avalonia.Data.ReflectionBinding("AmountLabel"),
                        [!TextBlock.ForegroundProperty] = new Avalonia.Data.ReflectionBinding("AmountColor"),
                        FontSize = 14,
                        FontWeight = Avalonia.Media.FontWeight.Bold,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        Margin = new Avalonia.Thickness(0, 0, 12, 0)
                    },
                    navigateButton
                }
            }
        };
    }
}
