/*
 * A modal window that builds or edits one restaurant order in memory and keeps it in step with the
 * tenant API. When it opens, it loads tables, active employees and menu products into the pickers,
 * and also the bill if the order already exists. Adding or removing lines only changes
 * _commande.Items. Enregistrer first validates the header fields, then POSTs a new order or PUTs
 * an existing one, and replaces _commande with the server's copy, which carries the order number
 * and computed totals. Envoyer en cuisine saves first and calls the send endpoint only after a
 * successful save.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Prise de commande : table (ou comptoir), couverts, serveur, lignes du menu ou saisies, cours,
/// modificateurs et rabais ; « Envoyer en cuisine » fait partir les lignes pas encore envoyées.
/// L'addition calculée par le serveur (TPS, TVQ) s'affiche à droite après chaque enregistrement.
/// </summary>
public sealed class RestaurantOrderEditorWindow : Window
{
    /// <summary>
    /// Course names offered in the course picker; the picker starts on index 1, so a new line
    /// defaults to « Plat ».
    /// </summary>
    private static readonly string[] Cours = { "Entrée", "Plat", "Dessert", "Boisson" };

    /// <summary>
    /// Client supplied by the caller; every load, save and send of this window goes through it.
    /// </summary>
    private readonly TenantApiClient _api;
    /// <summary>
    /// Table that must stay selectable even when it looks occupied: the existing order's table, or
    /// else the table the window was opened for. ChargerAsync reads it to mark that table valid and
    /// to preselect it.
    /// </summary>
    private readonly Guid? _tableVoulue;
    /// <summary>
    /// Working copy of the order. It is replaced by the server's response after each save or send,
    /// so its Id, OrderNumber and totals come from the server.
    /// </summary>
    private RestaurantOrder _commande;
    private readonly ComboBox _table = new() { Width = 280 };
    private readonly TextBox _couverts = ModuleUi.Champ("Couverts", 90);
    private readonly ComboBox _serveur = new() { Width = 220, PlaceholderText = "Serveur" };
    private readonly TextBox _notes = ModuleUi.Champ("Notes pour la cuisine", 300);
    private readonly ComboBox _produit = new() { Width = 260, PlaceholderText = "Produit du menu" };
    private readonly TextBox _description = ModuleUi.Champ("…ou article saisi", 200);
    private readonly TextBox _prix = ModuleUi.Champ("Prix ($)", 90);
    private readonly TextBox _quantite = ModuleUi.Champ("Qté", 60);
    private readonly ComboBox _cours = new() { Width = 130, ItemsSource = Cours, SelectedIndex = 1 };
    private readonly TextBox _modifs = ModuleUi.Champ("Modificateurs (sans oignons…)", 230);
    private readonly TextBox _rabais = ModuleUi.Champ("Rabais du ticket ($)", 150);
    /// <summary>
    /// _lignes lists the editable lines, while _facture lists the bill lines computed by the
    /// server.
    /// </summary>
    private readonly ItemsControl _lignes = new();
    private readonly ItemsControl _facture = new() { ItemTemplate = BillLineTemplate() };
    private readonly TextBlock _totaux = LectureUi.Texte("");
    private readonly TextBlock _statut = LectureUi.Texte("");

    /// <summary>
    /// commande is null for a new order, which starts with two covers and an empty Id; tableId
    /// matters only when no existing order is given.
    /// </summary>
    public RestaurantOrderEditorWindow(TenantApiClient api, RestaurantOrder? commande, Guid? tableId)
    {
        _api = api;
        _commande = commande ?? new RestaurantOrder { Covers = 2 };
        _tableVoulue = commande?.TableId ?? tableId;
        Title = commande is null ? "Nouvelle commande" : "Commande " + commande.OrderNumber;
        Width = 1100;
        Height = 720;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        _quantite.Text = "1";
        _couverts.Text = _commande.Covers.ToString();
        _notes.Text = _commande.Notes;
        // A zero discount leaves the field empty; otherwise it is written with a dot and two
        // decimals, so 5 becomes 5.00.
        _rabais.Text = _commande.Discount > 0 ? _commande.Discount.ToString("0.00", CultureInfo.InvariantCulture) : "";
        // Each editable row is built by LigneEditeur and bound to an EditorLine.
        _lignes.ItemTemplate = new FuncDataTemplate<EditorLine>((_, _) => LigneEditeur());

        var gauche = new StackPanel
        {
            Spacing = 8,
            Children =
            {
                ModuleUi.Titre(Title), _statut,
                ModuleUi.Ligne(_table, _couverts, _serveur), _notes,
                ModuleUi.Titre("Lignes"),
                ModuleUi.Ligne(_produit, _description, _prix, _quantite, _cours),
                ModuleUi.Ligne(_modifs, ModuleUi.Bouton("+ Ajouter la ligne", (_, _) => AjouterLigne())),
                _lignes, _rabais,
                ModuleUi.Ligne(
                    ModuleUi.Bouton("Enregistrer", async (_, _) => await EnregistrerAsync()),
                    ModuleUi.Bouton("🍳 Envoyer en cuisine", async (_, _) => await EnvoyerAsync(), primaire: true),
                    ModuleUi.Bouton("Fermer", (_, _) => Close()))
            }
        };
        var droite = new StackPanel { Spacing = 6, Children = { ModuleUi.Titre("Addition"), _facture, _totaux } };
        // Two columns in a 2:1 ratio: the editable order on the left and the bill in its own
        // scrolling column on the right.
        var grille = new Grid { ColumnDefinitions = new ColumnDefinitions("2*,*"), Margin = new Thickness(20) };
        grille.Children.Add(new ScrollViewer { Content = gauche });
        var colonne = new ScrollViewer { Content = droite, Margin = new Thickness(16, 0, 0, 0) };
        Grid.SetColumn(colonne, 1);
        grille.Children.Add(colonne);
        Content = grille;
        // Existing lines are shown at once, while the network loads wait for the Opened event.
        MontrerLignes();
        Opened += async (_, _) => await ChargerAsync();
    }

    /// <summary>Ligne de l'addition : article et modificateurs, quantité, prix, montant.</summary>
    internal static IDataTemplate BillLineTemplate() => new FuncDataTemplate<BillLineRow>((_, _) =>
    {
        // Columns are description, quantity, unit price and amount, with the last three
        // right-aligned; the detail line under the description is hidden when HasDetail is false.
        // RestaurantView's bill overlay reuses this template.
        var grille = new Grid { ColumnDefinitions = new ColumnDefinitions("2*,50,90,90"), Margin = new Thickness(0, 2) };
        var article = new StackPanel();
        article.Children.Add(Lie(new TextBlock { FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap }, "Description"));
        article.Children.Add(Lie(new TextBlock { FontSize = 11, Opacity = 0.7 }, "Detail", "HasDetail"));
        grille.Children.Add(article);
        foreach (var (chemin, colonne) in new[] { ("QtyText", 1), ("PriceText", 2), ("AmountText", 3) })
        {
            var t = Lie(new TextBlock { HorizontalAlignment = HorizontalAlignment.Right }, chemin);
            Grid.SetColumn(t, colonne);
            grille.Children.Add(t);
        }
        return grille;
    });

    /// <summary>
    /// Binds the text to the given property path of the data context and, when visible is given,
    /// binds IsVisible to that path; it returns the same block so calls can be nested.
    /// </summary>
    private static TextBlock Lie(TextBlock t, string chemin, string? visible = null)
    {
        t.Bind(TextBlock.TextProperty, new Binding(chemin));
        if (visible is not null) t.Bind(IsVisibleProperty, new Binding(visible));
        return t;
    }

    private Control LigneEditeur()
    {
        // Seven columns: article, course, quantity, price, discount, amount and the remove button.
        var grille = new Grid { ColumnDefinitions = new ColumnDefinitions("2*,80,50,90,80,90,Auto"), Margin = new Thickness(0, 2) };
        var article = new StackPanel();
        article.Children.Add(Lie(new TextBlock { FontWeight = FontWeight.SemiBold }, "Description"));
        article.Children.Add(Lie(new TextBlock { FontSize = 11, Opacity = 0.7 }, "Detail", "HasDetail"));
        grille.Children.Add(article);
        var colonne = 1;
        foreach (var chemin in new[] { "Course", "QtyText", "PriceText", "DiscountText", "AmountText" })
        {
            // Only the course column (index 1) is left-aligned; the numeric columns are
            // right-aligned.
            var t = Lie(new TextBlock { HorizontalAlignment = colonne == 1 ? HorizontalAlignment.Left : HorizontalAlignment.Right }, chemin);
            Grid.SetColumn(t, colonne++);
            grille.Children.Add(t);
        }
        var retirer = new Button { Content = "✕", Margin = new Thickness(8, 0, 0, 0), Classes = { "ghost" } };
        retirer.Bind(IsEnabledProperty, new Binding("CanRemove"));
        retirer.Bind(ToolTip.TipProperty, new Binding("RemoveTip"));
        // Tag is bound to the row's data context, the EditorLine, so the click handler can tell
        // which item to drop.
        retirer.Bind(TagProperty, new Binding());
        retirer.Click += (s, _) =>
        {
            // Removal only edits the local item list, and the server sees it at the next save; the
            // button's enabled state and tooltip come from CanRemove and RemoveTip.
            if ((s as Control)?.Tag is EditorLine l) { _commande.Items.Remove(l.Item); MontrerLignes(); }
        };
        Grid.SetColumn(retirer, 6);
        grille.Children.Add(retirer);
        return grille;
    }

    /// <summary>
    /// Rebuilds the row list from _commande.Items ordered by LineNumber; it runs after each local
    /// change and after the working copy is replaced.
    /// </summary>
    private void MontrerLignes() =>
        _lignes.ItemsSource = _commande.Items.OrderBy(i => i.LineNumber).Select(i => new EditorLine(i)).ToList();

    private async Task ChargerAsync()
    {
        try
        {
            // Tables, employees and products are fetched one after the other; any failure skips
            // the rest and puts the error text in the status line.
            var tables = await _api.GetTenantAsync<List<RestaurantTable>>("restaurant/tables") ?? new();
            // The counter choice has no table and is always valid, which makes it the fallback
            // selection.
            var choix = new List<TableChoice> { new(null, "Comptoir (sans table)", true) };
            choix.AddRange(tables.Where(t => t.IsActive).OrderBy(t => t.Code).Select(t =>
            {
                // A table can take the order when it is Available or Seated, or when it is the
                // table this window is tied to. Other tables are listed with « occupée » and
                // marked invalid, and EnregistrerAsync refuses them. For example, code T4 in zone
                // Terrasse with 4 places and status Served reads « Table T4 — Terrasse (4 places)
                // — occupée ».
                var libre = t.Id == _tableVoulue || t.Status is TableStatus.Available or TableStatus.Seated;
                var zone = string.IsNullOrWhiteSpace(t.Zone) ? "" : " — " + t.Zone;
                return new TableChoice(t, $"Table {t.Code}{zone} ({t.Capacity} places){(libre ? "" : " — occupée")}", libre);
            }));
            _table.ItemsSource = choix;
            // Preselects the wanted table, or the counter when there is none or that table is
            // inactive.
            _table.SelectedItem = choix.FirstOrDefault(c => c.Table?.Id == _tableVoulue) ?? choix[0];

            var serveurs = (await _api.GetTenantAsync<List<Employee>>("employees") ?? new())
                .Where(e => e.IsActive).Select(e => new ServerChoice(e, e.FullName)).ToList();
            _serveur.ItemsSource = serveurs;
            // No server is preselected when the order has none or when that employee is inactive.
            _serveur.SelectedItem = serveurs.FirstOrDefault(s => s.Employee.Id == _commande.ServerId);

            _produit.ItemsSource = (await _api.GetTenantAsync<List<Product>>("products") ?? new())
                .OrderBy(p => p.Name).Select(p => new ProductChoice(p)).ToList();
            // An empty Id means the order was never saved, so there is no bill to fetch yet;
            // AdditionAsync has no try of its own and relies on this catch.
            if (_commande.Id != Guid.Empty) await AdditionAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private void AjouterLigne()
    {
        // A selected menu product wins over the typed description and price.
        var produit = _produit.SelectedItem as ProductChoice;
        var description = produit?.Product.Name ?? (_description.Text ?? "").Trim();
        if (description.Length == 0) { _statut.Text = "Choisissez un produit ou saisissez un article."; return; }
        var prix = produit?.Product.SalePrice ?? 0m;
        // The typed price is parsed only for a free-text article; with a product, the product's
        // sale price is kept.
        if (produit is null && !LectureUi.Saisie(_prix.Text ?? "", out prix)) { _statut.Text = "Prix invalide."; return; }
        // Quantity must parse and be strictly positive, so 0 or a negative value is refused.
        if (!LectureUi.Saisie(_quantite.Text ?? "", out var quantite) || quantite <= 0) { _statut.Text = "Quantité invalide."; return; }
        _commande.Items.Add(new RestaurantOrderItem
        {
            LineNumber = _commande.Items.Select(i => i.LineNumber).DefaultIfEmpty().Max() + 1,
            ProductId = produit?.Product.Id,
            Description = description,
            UnitPrice = prix,
            Quantity = quantite,
            Course = _cours.SelectedItem as string,
            Modifiers = string.IsNullOrWhiteSpace(_modifs.Text) ? null : _modifs.Text.Trim()
        });
        // The entry fields are cleared and quantity is reset to 1 for the next line; the course
        // picker and the discount field keep their values.
        _produit.SelectedItem = null;
        _description.Text = _prix.Text = _modifs.Text = "";
        _quantite.Text = "1";
        _statut.Text = "";
        MontrerLignes();
    }

    /// <summary>Enregistre la commande ; le serveur la numérote et recalcule ses montants. Faux si refusée.</summary>
    private async Task<bool> EnregistrerAsync()
    {
        // Checks run in order and stop at the first failure with a status message: a valid table
        // choice, at least 1 cover, a non-negative discount when one is typed, and at least one
        // line. Nothing is sent while any check fails.
        if (_table.SelectedItem is not TableChoice table || !table.Valid) { _statut.Text = "Cette table est occupée : choisissez-en une autre ou le comptoir."; return false; }
        if (!int.TryParse(_couverts.Text?.Trim(), out var couverts) || couverts < 1) { _statut.Text = "Nombre de couverts invalide."; return false; }
        var rabais = 0m;
        if (!string.IsNullOrWhiteSpace(_rabais.Text) && (!LectureUi.Saisie(_rabais.Text, out rabais) || rabais < 0)) { _statut.Text = "Rabais invalide."; return false; }
        if (_commande.Items.Count == 0) { _statut.Text = "Ajoutez au moins une ligne."; return false; }
        // The label is built from the table code and left null for the counter.
        _commande.TableId = table.Table?.Id;
        _commande.TableLabel = table.Table is null ? null : "Table " + table.Table.Code;
        _commande.Covers = couverts;
        _commande.ServerId = (_serveur.SelectedItem as ServerChoice)?.Employee.Id;
        _commande.ServerName = (_serveur.SelectedItem as ServerChoice)?.Label;
        _commande.Notes = _notes.Text;
        _commande.Discount = rabais;
        try
        {
            // An empty Id means a new order, created by POST; otherwise the order is updated by
            // PUT. The returned order replaces the working copy, so later saves and sends use its
            // Id.
            _commande = _commande.Id == Guid.Empty
                ? await _api.SendTenantAsync<RestaurantOrder>(HttpMethod.Post, "restaurant/orders", _commande)
                : await _api.SendTenantAsync<RestaurantOrder>(HttpMethod.Put, $"restaurant/orders/{_commande.Id}", _commande);
            Title = "Commande " + _commande.OrderNumber;
            _statut.Text = $"Commande {_commande.OrderNumber} enregistrée.";
            MontrerLignes();
            // The bill is fetched after the working copy is replaced, so the totals shown come
            // from the saved order.
            await AdditionAsync();
            return true;
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); return false; }
    }

    private async Task EnvoyerAsync()
    {
        // A refused or failed save stops the send here, and its message stays in the status line.
        if (!await EnregistrerAsync()) return;
        try
        {
            // The response replaces the working copy, and the line list is then rebuilt from the
            // server's copy.
            _commande = await _api.SendTenantAsync<RestaurantOrder>(HttpMethod.Post, $"restaurant/orders/{_commande.Id}/send");
            _statut.Text = $"Commande {_commande.OrderNumber} envoyée en cuisine.";
            MontrerLignes();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task AdditionAsync()
    {
        // Bill lines come from the server, while the totals are read from the working copy; a null
        // answer shows an empty bill.
        var lignes = await _api.GetTenantAsync<List<RestaurantBillLineDto>>($"restaurant/orders/{_commande.Id}/bill") ?? new();
        _facture.ItemsSource = lignes.Select(l => new BillLineRow(l)).ToList();
        _totaux.Text = $"Sous-total {RestaurantFr.Money(_commande.Subtotal)} · rabais {RestaurantFr.Money(_commande.Discount)}\n"
            + $"TPS {RestaurantFr.Money(_commande.GstTotal)} · TVQ {RestaurantFr.Money(_commande.QstTotal)}\nTotal {RestaurantFr.Money(_commande.Total)}";
    }
}
