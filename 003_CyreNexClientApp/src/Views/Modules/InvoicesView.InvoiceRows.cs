/*
 * Loads further pages of invoices from the server and builds the visual row used for each invoice.
 * LoadMoreInvoicesAsync appends a deduplicated page to _allInvoices, records the server's total
 * and truncation flag, then calls ApplyFilter to refresh the display. BuildInvoiceRow returns a
 * two-row grid whose texts and colours are bound by property name to the row's data context rather
 * than set directly.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
namespace CyreNex.Client.App.Views.Modules;
public partial class InvoicesView : UserControl
{
    /// <summary>
    /// The Load more button is disabled for the whole request so repeated clicks cannot start
    /// overlapping loads, and the finally block re-enables it even after a failure.
    /// </summary>
    private async void LoadMoreInvoicesAsync()
    {
        ((InputElement) LoadMoreBtn).IsEnabled = false;
        try
        {
            // The offset is the number of invoices already held, so with 40 loaded the next page
            // starts at index 40.
            var (items, total, tronque) = await _api.ListInvoicesPageAsync(
                _allInvoices
                   .Count,
                PageSize,
                search:
                _search
                   ,
                status: ServerStatus
             );
            // Ids already loaded are skipped, so an invoice that appears again in a later page is
            // not listed twice.
            var connues = _allInvoices.Select(i => i.Id).ToHashSet();
            _allInvoices
               .AddRange(
                items.Where(i
                    => !connues
                       .Contains(i
                          .Id
                      )
                )
             );
            _serverTotal = total;
            // The truncation flag stays set only while the server is still returning items, so an
            // empty page clears it.
            _serverTronque = tronque
                          && items
                            .Count
                         > 0;
            ApplyFilter();
        }
        catch (System
              .Exception ex
           )
        {
            // Failures are reported through the status line, with the exception message appended,
            // rather than thrown out of this async void method.
            ShowStatus(
                "Chargement échoué : "
              + ex
                .Message,
                true
             );
        }
        finally
        {
            ((InputElement) LoadMoreBtn).IsEnabled = true;
        }
    }

    /// <summary>
    /// Column 0 holds the number with the date and the customer; column 1 holds the right-aligned
    /// status and total.
    /// </summary>
    private Control BuildInvoiceRow()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            RowSpacing = 3
        };

        var header = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Foreground = this.FindResource("TextSecondaryBrush") as IBrush
        };
        Grid.SetRow(header, 0);
        Grid.SetColumn(header, 0);
        var numberRun = new Run { FontFamily = new FontFamily("Consolas, monospace") };
        numberRun.Bind(Run.TextProperty, new Binding("Number"));
        header.Inlines!.Add(numberRun);
        header.Inlines.Add(" ");
        var dateRun = new Run();
        // The format puts a separator before the date, so a value X is shown as "  ·  X".
        dateRun.Bind(Run.TextProperty, new Binding("IssueDateText") { StringFormat = "  ·  {0}" });
        header.Inlines.Add(dateRun);
        grid.Children.Add(header);

        var status = new TextBlock
        {
            Margin = new Avalonia.Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold
        };
        Grid.SetRow(status, 0);
        Grid.SetColumn(status, 1);
        status.Bind(TextBlock.TextProperty, new Binding("StatusFr"));
        status.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));
        grid.Children.Add(status);

        var client = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.SemiBold,
            FontSize = 13,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetRow(client, 1);
        Grid.SetColumn(client, 0);
        client.Bind(TextBlock.TextProperty, new Binding("CustomerName"));
        // The tooltip shows the full customer name when the text is cut off with an ellipsis.
        client.Bind(ToolTip.TipProperty, new Binding("CustomerName"));
        grid.Children.Add(client);

        var totalText = new TextBlock
        {
            Margin = new Avalonia.Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            FontWeight = FontWeight.Bold,
            FontSize = 13
        };
        Grid.SetRow(totalText, 1);
        Grid.SetColumn(totalText, 1);
        totalText.Bind(TextBlock.TextProperty, new Binding("TotalText"));
        grid.Children.Add(totalText);

        return grid;
    }
}
