/*
 * Builds in code the visual for one payment row: a 38-pixel white grid whose text blocks bind by
 * property name to the row's data context (PaymentDate, InvoiceNumber, Method, Reference, Amount),
 * with a fixed label in the last column. Build hands the finished grid back as an object.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CyreNex.Client.App.Views;

public partial class CustomerDetailWindow : Window
{
    private static partial class PaymentRowTemplate
    {
        /// <summary>
        /// Each call creates a new control tree. The bindings have no explicit source, so they
        /// resolve against whatever DataContext the host gives the returned grid.
        /// </summary>
        public static object Build(IServiceProvider services)
        {
            // Five fixed-width columns plus one star column; column indexes below must match this
            // order (date, invoice, method and reference, amount, kind).
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("120,140,*,160,140"),
                Height = 38,
                Background = new ImmutableSolidColorBrush(0xFFFFFFFF)
            };

            var dateText = new TextBlock
            {
                Margin = new Thickness(14, 0, 14, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // The format shows year, month and day with zero padding and drops any time of day.
            dateText.Bind(TextBlock.TextProperty, new Binding("PaymentDate") { StringFormat = "{0:yyyy-MM-dd}" });
            Grid.SetColumn(dateText, 0);
            row.Children.Add(dateText);

            var referenceText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("Consolas, monospace"),
                FontSize = 11
            };
            referenceText.Bind(TextBlock.TextProperty, new Binding("InvoiceNumber"));
            Grid.SetColumn(referenceText, 1);
            row.Children.Add(referenceText);

            var methodPanel = new StackPanel
            {
                Spacing = 2,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(methodPanel, 2);
            row.Children.Add(methodPanel);

            var methodText = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                FontSize = 12
            };
            // The converter is looked up once, when the row is built. If Application.Current is
            // null, or the resource is missing or is not an IValueConverter, Converter stays null
            // and the enum value is shown as its plain text.
            methodText.Bind(TextBlock.TextProperty, new Binding("Method")
            {
                Converter = Application.Current?.FindResource("EnumFr") as IValueConverter,
                ConverterParameter = "PaymentMethod"
            });
            methodPanel.Children.Add(methodText);

            var noteText = new TextBlock
            {
                FontSize = 10
            };
            noteText.Bind(TextBlock.TextProperty, new Binding("Reference"));
            // Binding to the resource observable makes the brush follow later resource changes
            // instead of taking a single lookup. It resolves from the text block's place in the
            // tree once the row is attached.
            noteText.Bind(TextBlock.ForegroundProperty, noteText.GetResourceObservable("TextSecondaryBrush"));
            methodPanel.Children.Add(noteText);

            var amountText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                FontWeight = FontWeight.Bold,
                Foreground = new ImmutableSolidColorBrush(0xFF27AE60)
            };
            // C2 uses the current culture, so 1234.5 shows as $1,234.50 under en-US.
            amountText.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "{0:C2}" });
            Grid.SetColumn(amountText, 3);
            row.Children.Add(amountText);

            // This column shows the same fixed text on every row and binds to nothing.
            var kindText = new TextBlock
            {
                Text = "Paiement",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 14, 0),
                FontSize = 11
            };
            kindText.Bind(TextBlock.ForegroundProperty, kindText.GetResourceObservable("TextSecondaryBrush"));
            Grid.SetColumn(kindText, 4);
            row.Children.Add(kindText);

            return row;
        }
    }
}
