/*
 * Lists the recurring invoice templates, sorted by next run date, and opens
 * RecurringTemplateDialog either empty for a new template or with the selected template for
 * editing. After the dialog reports a save, the view shows the template's name and reloads the
 * list from the server.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Facturation récurrente : les modèles, un nouveau modèle ou la modification du modèle choisi (RecurringTemplateDialog).</summary>
public sealed class RecurringInvoicesView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut = ModuleUi.Note("");
    /// <summary>
    /// Each row shows the pre-tax total as the sum of quantity times unit price; lines of 2 × 50
    /// and 1 × 25 give 125.
    /// </summary>
    private readonly ListBox _liste = new()
    {
        Name = "TemplatesList", Height = 420,
        ItemTemplate = new FuncDataTemplate<RecurringInvoiceTemplate>((t, _) => new TextBlock
        {
            Text = t is null ? "" : $"{t.Name} — {RecurringText.FrequencyLabel(t.Frequency)} — "
                + $"{ModuleFormParts.Money(t.Lines.Sum(l => l.Quantity * l.UnitPrice))} avant taxes — prochaine facture le {t.NextRunDate:yyyy-MM-dd} — {RecurringText.StatusLabel(t.Status)}",
        }),
    };

    public RecurringInvoicesView()
    {
        Content = new StackPanel
        {
            Margin = new Thickness(24), Spacing = 8,
            Children =
            {
                ModuleUi.Titre("Facturation récurrente"), _liste, _statut,
                ModuleUi.Ligne(ModuleUi.Bouton("+ Nouveau modèle", (_, _) => Ouvrir(null), primaire: true), ModuleUi.Bouton("✎ Modifier", OnModifier)),
            },
        };
        _ = ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        // Soonest next run date first; a failure leaves the previous list and writes the message
        // into the status line.
        try { _liste.ItemsSource = (await _api.ListRecurringAsync()).OrderBy(t => t.NextRunDate).ToList(); }
        catch (Exception ex) { _statut.Text = ModuleFormParts.Friendly(ex); }
    }

    private void OnModifier(object? s, RoutedEventArgs e)
    {
        // Does nothing when no template is selected.
        if (_liste.SelectedItem is RecurringInvoiceTemplate t) Ouvrir(t);
    }

    private async void Ouvrir(RecurringInvoiceTemplate? modele)
    {
        var dlg = new RecurringTemplateDialog(_api, modele);
        // Stops here unless the dialog returns true, so cancelling neither changes the status line
        // nor reloads.
        if (!await dlg.ShowDialog<bool>((Window)TopLevel.GetTopLevel(this)!)) return;
        _statut.Text = $"Modèle « {dlg.SavedName} » enregistré.";
        await ChargerAsync();
    }
}
