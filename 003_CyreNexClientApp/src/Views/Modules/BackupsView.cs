/*
 * Shows database backups and lets the user start or restore one. ChargerAsync fills the record
 * counts and the backup history, newest first, with a Restore button on each available backup. It
 * runs at construction and after each action. "Sauvegarder maintenant" posts to backups and then
 * reloads. Restoring looks up the company's legal name and passes it, with the chosen backup, to
 * RestoreBackupDialog. The string the dialog returns is posted as the restore confirmation. Errors
 * from every step are written to the status line.
 */
using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Layout;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Sauvegardes et restauration : le contenu de la base (BackupStats), l'historique des sauvegardes,
/// « Sauvegarder maintenant » et « Restaurer… » par ligne (RestoreBackupDialog).
/// </summary>
public sealed class BackupsView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly TextBlock _statut = new() { TextWrapping = Avalonia.Media.TextWrapping.Wrap, Name = "StatutSauvegardes" };
    private readonly TextBlock _contenu = ModuleUi.Note("");
    private readonly StackPanel _liste = new() { Spacing = 3 };

    public BackupsView()
    {
        var panel = new StackPanel { Margin = new Avalonia.Thickness(32, 24), Spacing = 8, MaxWidth = 1100, HorizontalAlignment = HorizontalAlignment.Left };
        panel.Children.Add(ModuleUi.Titre("Sauvegardes et restauration"));
        panel.Children.Add(_contenu);
        panel.Children.Add(ModuleUi.Bouton("Sauvegarder maintenant", async (_, _) => await SauvegarderAsync(), true));
        panel.Children.Add(_statut);
        panel.Children.Add(ModuleUi.Titre("Historique"));
        panel.Children.Add(_liste);
        Content = new ScrollViewer { Content = panel };
        // Started without awaiting. ChargerAsync reports its own failures in the status line.
        _ = ChargerAsync();
    }

    private async Task ChargerAsync()
    {
        try
        {
            var s = await _api.GetTenantAsync<BackupStats>("backups/stats");
            // When the stats come back null, the counts line keeps its previous text.
            if (s != null)
                _contenu.Text = $"Contenu de la base : {s.Customers} clients, {s.Vendors} fournisseurs, {s.Invoices} factures, {s.Quotes} soumissions, " +
                                $"{s.PurchaseOrders} bons de commande, {s.VendorBills} factures fournisseurs, {s.Products} produits, {s.Accounts} comptes, " +
                                $"{s.JournalEntries} écritures, {s.BankTransactions} transactions bancaires, {s.Expenses} dépenses, {s.Employees} employés, {s.FixedAssets} immobilisations.";
            // The history is cleared before the list request. If that request fails, the history
            // stays empty and the error shows in the status line.
            _liste.Children.Clear();
            var liste = await _api.GetTenantAsync<List<BackupRecordDto>>("backups") ?? [];
            if (liste.Count == 0) _liste.Children.Add(ModuleUi.Note("Aucune sauvegarde."));
            foreach (var b in liste.OrderByDescending(b => b.StartedAtUtc))
            {
                // "Manual" and "PreRestore" have their own labels. Any other kind, including null,
                // is shown as automatic.
                var genre = b.Kind switch { "Manual" => "manuelle", "PreRestore" => "Avant restauration", _ => "automatique" };
                var ligne = ModuleUi.Ligne(new TextBlock
                {
                    Text = $"{RestoreBackupDialog.QuandLocal(b.StartedAtUtc)} — {genre} — {b.FileName} — {b.FileSizeBytes / 1024 + 1} Ko" +
                           (b.RestoredAtUtc is { } r ? $" — restaurée le {RestoreBackupDialog.QuandLocal(r)} par {b.RestoredByEmail}" : ""),
                    VerticalAlignment = VerticalAlignment.Center,
                });
                // Only backups marked Disponible get a Restore button.
                if (b.Disponible) ligne.Children.Add(ModuleUi.Bouton("Restaurer…", async (_, _) => await RestaurerAsync(b)));
                _liste.Children.Add(ligne);
            }
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task SauvegarderAsync()
    {
        try
        {
            // The backup request has an empty JSON body, and the server's reply is not used.
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, "backups", new { });
            await ChargerAsync();
            _statut.Text = "Sauvegarde terminée.";
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task RestaurerAsync(BackupRecordDto b)
    {
        // The dialog needs a Window owner. Hosted anywhere else, the restore does nothing.
        if (TopLevel.GetTopLevel(this) is not Window fenetre) return;
        try
        {
            // A missing company record gives an empty name to the dialog.
            var nom = (await _api.GetCompanyAsync())?.LegalName ?? "";
            var confirmation = await new RestoreBackupDialog(b, nom).ShowDialog<string?>(fenetre);
            // A null result means the dialog was cancelled, so no restore request is sent.
            if (confirmation is null) return;
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, $"backups/{b.Id}/restore", new BackupRestoreRequest(confirmation));
            await ChargerAsync();
            _statut.Text = $"Sauvegarde du {RestoreBackupDialog.QuandLocal(b.StartedAtUtc)} restaurée.";
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
