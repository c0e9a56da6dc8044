/*
 * Handles body-shop estimate lines and the estimate list rows for this view. Saving a line sends
 * it through `_api`, then reloads the whole active estimate so the screen shows what the server
 * now holds. `OpenEstimateAsync` is the shared reload path: it replaces `_active`, re-renders and
 * switches to the estimate tab. Failures are reported through `Erreur` rather than thrown.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public partial class BodyShopEstimateView
{
    private async void OnSaveLine(object? s, RoutedEventArgs e)
    {
        // This is an async void event handler, so any exception it let escape could not be awaited
        // by a caller; everything is caught here and shown as a message.
        try
        {
            if (_active == null || s is not Button { Tag: EstimateLine line }) return;
            await _api.UpdateBodyLineAsync(_active.Id, line.Id, ToDto(line));
            // The success message appears only if the reload also worked, since a failed reload
            // has already shown its own error.
            if (await OpenEstimateAsync(_active.Id)) Info("Ligne enregistrée.");
        }
        catch (Exception ex) { Erreur($"Ligne NON enregistrée : {Lisible(ex)}"); }
    }

    private async Task<bool> OpenEstimateAsync(Guid id)
    {
        try
        {
            // The header error is cleared only when switching to a different estimate, or when
            // none is open; reopening the same one keeps it visible.
            if (_active == null || _active.Id != id) EnteteErrorText.IsVisible = false;
            _active = await _api.GetBodyEstimateAsync(id);
            RenderActive();
            if (EstimateTab != null) EstimateTab.IsSelected = true;
            return true;
        }
        catch (Exception ex)
        {
            Erreur($"Dossier non ouvert : {Lisible(ex)}");
            return false;
        }
    }

    /// <summary>
    /// Row cells bind to the row's data item, so one builder serves every estimate in the list.
    /// </summary>
    private Control BuildEstimateRow()
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("130,2*,110,90,80,110,Auto") };

        var number = RowCell(0, "Number");
        number.FontFamily = new FontFamily("Consolas, monospace");
        number.FontWeight = FontWeight.SemiBold;
        grid.Children.Add(number);

        var title = RowCell(1, "VehicleLabel");
        title.FontWeight = FontWeight.SemiBold;
        grid.Children.Add(title);

        var customer = RowCell(2, "CustomerName");
        if (this.FindResource("TextSecondaryBrush") is IBrush secondary) customer.Foreground = secondary;
        grid.Children.Add(customer);

        grid.Children.Add(RowCell(3, "Status"));
        // A format such as `{0:0.##}` drops trailing zeros: 3.456 shows as "3.46 h" and 3 shows as
        // "3 h".
        grid.Children.Add(RowCell(4, "TotalHours", "{0:0.##} h"));

        var total = RowCell(5, "Total", "{0:C2}");
        total.FontWeight = FontWeight.SemiBold;
        grid.Children.Add(total);

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        Grid.SetColumn(actions, 6);

        var open = new Button { Content = "Ouvrir", Padding = new Thickness(10, 4, 10, 4), FontSize = 11 };
        open.Classes.Add("primary");
        open.Click += OnPickId;
        // An empty binding puts the whole row item in `Tag`, so the click handler receives the
        // estimate itself.
        open[!Control.TagProperty] = new Binding();
        actions.Children.Add(open);

        var delete = new Button { Content = "🗑", Padding = new Thickness(6, 4, 6, 4) };
        delete.Classes.Add("ghost");
        delete.Click += OnDeleteEstimate;
        delete[!Control.TagProperty] = new Binding();
        actions.Children.Add(delete);

        grid.Children.Add(actions);

        var border = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(14, 10, 14, 10),
            Child = grid
        };
        if (this.FindResource("BorderBrush") is IBrush borderBrush) border.BorderBrush = borderBrush;
        return border;
    }

    private static TextBlock RowCell(int column, string path, string? format = null)
    {
        var text = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // With a null format the bound value is shown unformatted.
        text[!TextBlock.TextProperty] = new Binding(path) { StringFormat = format };
        Grid.SetColumn(text, column);
        return text;
    }
}
