/*
 * Describes a PdfViewModel as text: its file name, its size in kilobytes and, when a customer is
 * attached, one line per invoice, payment and credit note. The pages themselves are not rendered.
 * Ouvrir writes the bytes to the temp folder and hands the file to the system's default program.
 * Enregistrer writes them wherever the save dialog points. The button bar is docked at the bottom
 * so it stays visible while the details scroll.
 */
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Platform.Storage;

namespace CyreNex.Client.App.Views;

/// <summary>Visionneuse d'un PDF produit par l'application : ce qu'il contient, puis l'ouvrir ou l'enregistrer.</summary>
public sealed class PdfViewerWindow : Window
{
    public PdfViewModel Model { get; }

    public PdfViewerWindow(PdfViewModel vm)
    {
        Model = vm;
        Title = vm.FileName;
        Width = 640;
        Height = 520;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        var corps = new StackPanel { Spacing = 6, Margin = new Thickness(24) };
        corps.Children.Add(AccesUi.Titre(vm.FileName));
        // Size in KB with one decimal, formatted in the current culture; for example, 1536 bytes
        // show as 1.5.
        corps.Children.Add(AccesUi.Note($"{vm.Bytes.Length / 1024.0:N1} Ko"));
        // Customer is set only by EnrichFor360, so a plain PDF skips all the detail lines.
        if (vm.Customer is { } c)
        {
            corps.Children.Add(AccesUi.Etiquette($"{c.Name} — {vm.Invoices.Count} facture(s), {vm.Payments.Count} paiement(s), {vm.CreditNotes.Count} note(s) de crédit"));
            foreach (var i in vm.Invoices)
                corps.Children.Add(new TextBlock { Text = $"{i.IssueDate:yyyy-MM-dd}   Facture {i.Number}   {i.Total:N2} $   solde {i.Balance:N2} $" });
            foreach (var p in vm.Payments)
                corps.Children.Add(new TextBlock { Text = $"{p.PaymentDate:yyyy-MM-dd}   Paiement {p.Method}   {p.Amount:N2} $" });
            foreach (var r in vm.CreditNotes)
                corps.Children.Add(new TextBlock { Text = $"{r.Date:yyyy-MM-dd}   Note de crédit {r.DisplayNumber}   {r.Amount:N2} $" });
        }
        var erreur = AccesUi.Erreur();
        corps.Children.Add(erreur);

        var ouvrir = new Button { Content = "📄 Ouvrir" };
        ouvrir.Classes.Add("primary");
        ouvrir.Click += (_, _) =>
        {
            try
            {
                // The file name is reused as is in the temp folder, so opening the same PDF again
                // overwrites the earlier copy.
                var chemin = Path.Combine(Path.GetTempPath(), vm.FileName);
                File.WriteAllBytes(chemin, vm.Bytes);
                // UseShellExecute lets the operating system choose the program for the file. Any
                // failure while writing or launching is shown in the error text.
                Process.Start(new ProcessStartInfo(chemin) { UseShellExecute = true });
            }
            catch (Exception ex) { AccesUi.MontrerErreur(erreur, $"Ouverture impossible : {ex.Message}"); }
        };
        var enregistrer = new Button { Content = "💾 Enregistrer…" };
        enregistrer.Classes.Add("ghost");
        enregistrer.Click += async (_, _) =>
        {
            var f = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Enregistrer le PDF", SuggestedFileName = vm.FileName, DefaultExtension = "pdf",
            });
            // A cancelled save dialog returns null, and nothing is written.
            if (f is null) return;
            await using var s = await f.OpenWriteAsync();
            await s.WriteAsync(vm.Bytes);
        };
        var fermer = new Button { Content = "Fermer" };
        fermer.Classes.Add("ghost");
        fermer.Click += (_, _) => Close();
        var pied = new StackPanel
        {
            Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 10,
            Margin = new Thickness(20, 12), Children = { ouvrir, enregistrer, fermer },
        };
        // The bar is docked first; the scroll viewer, added last, fills the remaining space.
        DockPanel.SetDock(pied, Dock.Bottom);
        Content = new DockPanel { Children = { pied, new ScrollViewer { Content = corps } } };
    }
}
