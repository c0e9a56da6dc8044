/*
 * Builds the dashboard view, which asks its DashboardViewModel to load whenever the control joins
 * the visual tree. It also builds, in code, a one-row grid for a single entry. The row's text
 * blocks bind by property name to whatever data context the row receives.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services.Api;
using CyreNex.Client.App.ViewModels.Modules;

namespace CyreNex.Client.App.Views.Modules;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
        // This runs on every attach, so removing and re-adding the view loads again. The data
        // context must already be a DashboardViewModel at that moment, or nothing loads.
        AttachedToVisualTree += async (_, _) =>
        {
            if (DataContext is DashboardViewModel vm)
                await vm.LoadAsync();
        };
    }

    private Control BuildEntryRow()
    {
        // The number column is 120 pixels and the status column 80 pixels. The description gets
        // twice the share of each of the other three star columns.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("120,2*,*,*,*,80"),
            Height = 32
        };

        var number = new TextBlock
        {
            FontFamily = new FontFamily("Consolas, monospace"),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(number, 0);
        number.Bind(TextBlock.TextProperty, new Binding("Number"));
        row.Children.Add(number);

        var description = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(description, 1);
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        row.Children.Add(description);

        var date = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(date, 2);
        // Shows the date as a four-digit year, month and day joined by hyphens.
        date.Bind(TextBlock.TextProperty, new Binding("Date") { StringFormat = "{0:yyyy-MM-dd}" });
        row.Children.Add(date);

        var amount = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            FontWeight = FontWeight.SemiBold
        };
        Grid.SetColumn(amount, 3);
        // C2 formats the value as currency with exactly two decimals; the balance column uses the
        // same format.
        amount.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "{0:C2}" });
        row.Children.Add(amount);

        var balance = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        Grid.SetColumn(balance, 4);
        balance.Bind(TextBlock.TextProperty, new Binding("Balance") { StringFormat = "{0:C2}" });
        row.Children.Add(balance);

        var status = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            FontSize = 11
        };
        Grid.SetColumn(status, 5);
        // If the EnumFr resource is missing or is not a converter, the converter is null and the
        // raw status value is shown.
        status.Bind(TextBlock.TextProperty, new Binding("Status")
        {
            Converter = this.FindResource("EnumFr") as IValueConverter
        });
        // Without that brush, the status keeps the default foreground.
        if (this.FindResource("TextSecondaryBrush") is IBrush secondary)
            status.Foreground = secondary;
        row.Children.Add(status);

        return row;
    }
}
