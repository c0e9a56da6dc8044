/*
 * Builds one payment row for the vendor detail window as an Avalonia Grid, entirely in code. Each
 * cell binds by property name to Date, Reference, Method, Description and Amount. None of the
 * bindings sets a source, so they resolve against whatever DataContext the row receives from the
 * control that hosts it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views;

public partial class VendorDetailWindow
{
    // Payment row: date, reference, method + detail, amount, kind label
    private Control BuildPaymentRow()
    {
        // The two fixed columns on each side leave the star column to absorb the remaining width,
        // so only the method cell grows or shrinks with the window.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("120,140,*,160,140"),
            Height = 38,
            Background = Brushes.White,
        };

        var date = new TextBlock();
        Grid.SetColumn(date, 0);
        date.Bind(TextBlock.TextProperty, new Binding("Date") { StringFormat = "{0:yyyy-MM-dd}" });
        date.Margin = new Thickness(14, 0, 14, 0);
        date.VerticalAlignment = VerticalAlignment.Center;
        row.Children.Add(date);

        var reference = new TextBlock();
        Grid.SetColumn(reference, 1);
        reference.Bind(TextBlock.TextProperty, new Binding("Reference"));
        reference.VerticalAlignment = VerticalAlignment.Center;
        // If Consolas is not installed, the generic monospace family is used instead.
        reference.FontFamily = new FontFamily("Consolas, monospace");
        reference.FontSize = 11;
        row.Children.Add(reference);

        var method = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(method, 2);
        var methodName = new TextBlock();
        // If the EnumFr resource is missing or is not a converter, the cast gives null and the raw
        // Method value is shown.
        methodName.Bind(TextBlock.TextProperty, new Binding("Method")
        {
            Converter = this.FindResource("EnumFr") as IValueConverter,
            ConverterParameter = "PaymentMethod",
        });
        methodName.FontWeight = FontWeight.SemiBold;
        methodName.FontSize = 12;
        method.Children.Add(methodName);
        var methodDetail = new TextBlock();
        methodDetail.Bind(TextBlock.TextProperty, new Binding("Description"));
        methodDetail.FontSize = 10;
        methodDetail.Foreground = this.FindResource("TextSecondaryBrush") as IBrush;
        method.Children.Add(methodDetail);
        row.Children.Add(method);

        var amount = new TextBlock();
        Grid.SetColumn(amount, 3);
        // C2 uses the current culture's currency format, e.g. 1234.5 shows as "$1,234.50" under
        // en-US.
        amount.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "{0:C2}" });
        amount.VerticalAlignment = VerticalAlignment.Center;
        amount.HorizontalAlignment = HorizontalAlignment.Right;
        amount.FontWeight = FontWeight.Bold;
        // The value is read as ARGB, so the leading FF makes the colour fully opaque.
        amount.Foreground = new SolidColorBrush(Color.FromUInt32(0xFF2E86DE));
        row.Children.Add(amount);

        var kind = new TextBlock();
        Grid.SetColumn(kind, 4);
        // This text is fixed rather than bound, so every row built here shows the same label.
        kind.Text = "Paiement";
        kind.VerticalAlignment = VerticalAlignment.Center;
        kind.HorizontalAlignment = HorizontalAlignment.Right;
        // This right margin of 14 matches the date cell's left margin, so content is inset equally
        // at both edges.
        kind.Margin = new Thickness(0, 0, 14, 0);
        kind.FontSize = 11;
        kind.Foreground = this.FindResource("TextSecondaryBrush") as IBrush;
        row.Children.Add(kind);

        return row;
    }
}
