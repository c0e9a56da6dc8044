/*
 * Builds the restaurant screen in code: five tabs for the floor, orders, kitchen tickets, the
 * sales journal and register transactions, plus an overlay drawn above them for the bill and for
 * reason prompts. Attaching the view starts a 15-second kitchen timer and a load, and each tab
 * change starts another load. LoadAsync fetches tables, orders and register transactions and wraps
 * them in the row objects the item templates bind to. Row buttons find their row through the
 * sender's Tag; table status changes, deletions and kitchen steps run through AgirAsync, which
 * reports the outcome and reloads.
 */
using System.Globalization;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// L'écran du restaurant, construit en code (RestaurantView.axaml ne tient qu'une ligne de table) :
/// salle, commandes, cuisine, journal des ventes et transactions de caisse, et la fenêtre par-dessus
/// (addition, motif d'annulation).
/// </summary>
public partial class RestaurantView
{
    /// <summary>
    /// Client built from the current application state; every request of this screen uses it, and
    /// it is passed on to the order editor.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// Ticks every 15 seconds once started on attach; its Tick handler is wired in
    /// InitializeComponent.
    /// </summary>
    private readonly DispatcherTimer _kitchenTimer = new() { Interval = TimeSpan.FromSeconds(15) };
    private readonly TextBlock _statut = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
    private readonly ItemsControl _tables = new();
    private readonly ItemsControl _commandes = new();
    private readonly ItemsControl _cuisine = new();
    private readonly ItemsControl _caisse = new();
    /// <summary>
    /// Half-transparent black layer, hidden until a dialog is shown; it covers the whole screen
    /// because it shares the root grid cell with the body.
    /// </summary>
    private readonly Border _overlay = new() { IsVisible = false, Background = new SolidColorBrush(Color.Parse("#66000000")) };
    private readonly StackPanel _jLignes = new() { Spacing = 4 };
    private readonly StackPanel _jZ = new() { Spacing = 4 };
    private readonly TextBlock _jStatut = new() { TextWrapping = TextWrapping.Wrap };
    private readonly TextBox _jJour = ModuleUi.Champ("Jour (AAAA-MM-JJ)", 160);
    private readonly TextBox _jSeq = ModuleUi.Champ("N° de séquence", 140);
    private readonly TextBox _jRaison = ModuleUi.Champ("Motif (5 caractères min.)", 300);
    /// <summary>
    /// These fields are assigned in InitializeComponent, so nothing may read them before it has
    /// run.
    /// </summary>
    private TabControl MainTabs = null!;
    private TabItem Jt = null!, _ongletCuisine = null!;
    private ContentControl SalleGestion = null!;
    private Button BtnRafraichir = null!, BtnExporter = null!, BtnRapportZ = null!, BtnContrePasser = null!;
    /// <summary>
    /// Null whenever the management slot holds anything other than a RestaurantConfigView.
    /// </summary>
    private RestaurantConfigView? _config => SalleGestion.Content as RestaurantConfigView;
    /// <summary>
    /// Incremented by each LoadAsync call; a load keeps its own number and fills the lists only
    /// while that number is still the latest.
    /// </summary>
    private int _chargement;

    /// <summary>Le dernier chargement lancé (minuterie de la cuisine, fermeture de l'addition).</summary>
    internal Task LoadedTask { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// Creates all controls, item templates and tabs, then wires events. SelectionChanged is a
    /// bubbling routed event, so the handler reloads only when its source is MainTabs itself and
    /// not a selector inside a page. On each attach, the config view's Enregistree handler is
    /// removed before being added, so repeated attaches never stack it; then the kitchen timer
    /// starts and a load runs. The overlay is the root grid's second child, which draws it above
    /// the body.
    /// </summary>
    private void InitializeComponent()
    {
        BtnRafraichir = ModuleUi.Bouton("↻ Rafraîchir", (_, _) => { });
        BtnExporter = ModuleUi.Bouton("Exporter (CSV)", (_, _) => { });
        BtnRapportZ = ModuleUi.Bouton("Rapport Z", (_, _) => { }, primaire: true);
        BtnContrePasser = ModuleUi.Bouton("Contre-passer", (_, _) => { });
        _jJour.Text = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        _caisse.ItemTemplate = new FuncDataTemplate<PosRow>((p, _) => LignePos(p));
        _cuisine.ItemsPanel = CreateKitchenTicketsPanel();
        _cuisine.ItemTemplate = CreateKitchenTicketTemplate();
        _commandes.ItemTemplate = CreateOrderRowTemplate();
        _tables.ItemTemplate = new FuncDataTemplate<TableRow>((_, _) => BuildTableRow());

        SalleGestion = new ContentControl();
        var salle = Page(_tables, SalleGestion);
        var commandes = Page(ModuleUi.Ligne(ModuleUi.Bouton("+ Nouvelle commande", async (_, _) => await OuvrirEditeurAsync(null, null), primaire: true)), _commandes);
        var journal = Page(
            ModuleUi.Note("Journal des ventes chaîné : chaque ligne porte l'empreinte de la précédente. Une erreur se corrige par une contre-écriture, jamais par une suppression."),
            ModuleUi.Ligne(BtnRafraichir, BtnExporter, _jJour, BtnRapportZ),
            ModuleUi.Ligne(_jSeq, _jRaison, BtnContrePasser),
            _jStatut, _jZ, ModuleUi.Titre("Lignes du journal"), _jLignes);
        MainTabs = new TabControl();
        MainTabs.Items.Add(new TabItem { Header = "Salle", Content = salle });
        MainTabs.Items.Add(new TabItem { Header = "Commandes", Content = commandes });
        MainTabs.Items.Add(_ongletCuisine = new TabItem { Header = "Cuisine", Content = Page(_cuisine) });
        MainTabs.Items.Add(Jt = new TabItem { Header = "Journal des ventes", Content = journal });
        MainTabs.Items.Add(new TabItem { Header = "Transactions de caisse", Content = Page(_caisse) });
        MainTabs.SelectionChanged += (_, e) => { if (ReferenceEquals(e.Source, MainTabs)) LoadedTask = LoadAsync(); };

        var corps = new DockPanel { Margin = new Thickness(32, 24) };
        var entete = new StackPanel { Children = { ModuleUi.Titre("Restaurant"), _statut } };
        DockPanel.SetDock(entete, Dock.Top);
        corps.Children.Add(entete);
        corps.Children.Add(MainTabs);
        Content = new Grid { Children = { corps, _overlay } };

        _kitchenTimer.Tick += OnKitchenTimerTick;
        DetachedFromVisualTree += OnViewDetached;
        AttachedToVisualTree += (_, _) =>
        {
            if (_config is { } config) { config.Enregistree -= OnTableEnregistree; config.Enregistree += OnTableEnregistree; }
            _kitchenTimer.Start();
            LoadedTask = LoadAsync();
        };
    }

    /// <summary>
    /// Wraps the given controls in a spaced vertical stack inside a ScrollViewer, giving one
    /// scrolling page per tab.
    /// </summary>
    private static ScrollViewer Page(params Control[] enfants)
    {
        var pile = new StackPanel { Spacing = 8, Margin = new Thickness(0, 12, 0, 0) };
        pile.Children.AddRange(enfants);
        return new ScrollViewer { Content = pile };
    }

    /// <summary>Recharge tables, commandes et transactions de caisse ; le journal quand son onglet est affiché.</summary>
    private async Task LoadAsync()
    {
        // Only the latest load fills the lists: an earlier one that answers later would show stale data.
        var numero = ++_chargement;
        try
        {
            // The three lists are fetched one after the other, and a null answer counts as an
            // empty list.
            var tables = await _api.GetTenantAsync<List<RestaurantTable>>("restaurant/tables") ?? new();
            var commandes = await _api.GetTenantAsync<List<RestaurantOrder>>("restaurant/orders") ?? new();
            var caisse = await _api.GetTenantAsync<List<PosTransaction>>("pos/transactions") ?? new();
            // The check runs once, after all three requests, so a superseded load also skips the
            // journal reload below. With loads 3 and 4 in flight, load 3 finishing last sees 3 ≠ 4
            // and returns.
            if (numero != _chargement) return;
            // Open orders are those neither Closed nor Voided; they feed the table links and the
            // kitchen tickets.
            var ouvertes = commandes.Where(c => c.Status is not (RestaurantOrderStatus.Closed or RestaurantOrderStatus.Voided)).ToList();
            // Active tables come first, since false sorts before true, then tables are sorted by
            // code; each gets the first open order on its Id, or null.
            _tables.ItemsSource = tables.OrderBy(t => !t.IsActive).ThenBy(t => t.Code)
                .Select(t => new TableRow(t, ouvertes.FirstOrDefault(c => c.TableId == t.Id))).ToList();
            // Open orders come first and the rest follow, each part sorted newest first.
            _commandes.ItemsSource = commandes.OrderBy(c => !ouvertes.Contains(c)).ThenByDescending(c => c.OpenedAtUtc)
                .Select(c => new RestaurantOrderRow(c)).ToList();
            // Kitchen tickets are the open orders that are Sent or Ready, oldest first.
            _cuisine.ItemsSource = ouvertes.Where(c => c.Status is RestaurantOrderStatus.Sent or RestaurantOrderStatus.Ready)
                .OrderBy(c => c.OpenedAtUtc).Select(c => new RestaurantOrderRow(c)).ToList();
            _caisse.ItemsSource = caisse.OrderByDescending(t => t.TxDate).Select(t => new PosRow(t)).ToList();
            // The journal is reloaded only while its tab is selected.
            if (ReferenceEquals(MainTabs.SelectedItem, Jt)) await JChargerAsync();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>
    /// Reloads after the config view reports a saved table.
    /// </summary>
    private void OnTableEnregistree() => LoadedTask = LoadAsync();

    private bool IsKitchenTab() => ReferenceEquals(MainTabs.SelectedItem, _ongletCuisine);

    /// <summary>
    /// Replaces any previous overlay content with a centered white card 620 wide whose content
    /// scrolls past 640 high, so only one dialog shows at a time.
    /// </summary>
    private void ShowOverlay(Control contenu)
    {
        _overlay.Child = new Border
        {
            Background = Brushes.White, CornerRadius = new CornerRadius(10), Padding = new Thickness(24),
            Width = 620, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            Child = new ScrollViewer { Content = contenu, MaxHeight = 640 }
        };
        _overlay.IsVisible = true;
    }

    /// <summary>
    /// Hides the layer and drops its content, so the next dialog starts from a fresh control tree.
    /// </summary>
    private void HideOverlay()
    {
        _overlay.IsVisible = false;
        _overlay.Child = null;
    }

    // ---------- Journal : lecture des lignes JSON ----------

    private static string JT(JsonElement e, string p) => LectureUi.Txt(e, p);

    private static decimal JD(JsonElement e, string p) => LectureUi.Nb(e, p);

    /// <summary>
    /// Maps journal entry types to lowercase French labels; an unknown type is shown unchanged.
    /// </summary>
    private static string JType(string type) => type switch
    {
        "Vente" => "vente",
        "Correction" => "contre-écriture",
        "Remboursement" => "remboursement",
        _ => type
    };

    /// <summary>
    /// La comparaison pointeuse ↔ choix de service dont parle SelectionnerServeurCombo n'a pas
    /// d'écran dans ce dépôt : il n'y a aucune ligne de serveur à trouver.
    /// </summary>
    private LigneServeur? FindLine(int ligne) => null;

    private sealed record LigneServeur(ComboBox Server);

    // ---------- Salle ----------

    private static readonly IValueConverter OpaciteActive = new FuncValueConverter<bool, double>(actif => actif ? 1 : 0.5);

    /// <summary>Ligne d'une table, comme RestaurantView.axaml la décrit.</summary>
    private Control BuildTableRow()
    {
        // Seven columns: code, zone, capacity, status, current order, party size and actions.
        var grille = new Grid { ColumnDefinitions = new ColumnDefinitions("70,1.4*,60,110,1.2*,70,Auto") };
        // Local helper that adds a vertically centered, ellipsis-trimmed text cell bound to a
        // TableRow property and returns it for further styling.
        TextBlock Cellule(int colonne, string chemin)
        {
            var t = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
            t.Bind(TextBlock.TextProperty, new Binding(chemin));
            Grid.SetColumn(t, colonne);
            grille.Children.Add(t);
            return t;
        }
        var code = Cellule(0, "Code");
        code.FontFamily = new FontFamily("Consolas, monospace");
        code.FontWeight = FontWeight.SemiBold;
        Cellule(1, "Zone").Foreground = this.FindResource("TextSecondaryBrush") as IBrush;
        Cellule(2, "Capacity");
        Cellule(3, "StatusDisplay").FontWeight = FontWeight.SemiBold;
        Cellule(4, "CurrentOrderDisplay");
        Cellule(5, "PartySize").Foreground = this.FindResource("TextSecondaryBrush") as IBrush;

        // Fixed-width action panel in the last column, so rows stay aligned whichever buttons are
        // enabled.
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Width = 330, Margin = new Thickness(0, 0, 12, 0) };
        Grid.SetColumn(actions, 6);
        grille.Children.Add(actions);
        // The buttons are paired with TableRow flags: order with CanLaunchOrder, open with
        // IsOccupied, seat with CanSeat, free with CanFree, and edit and delete with IsActive.
        AddRowButton(actions, "ghost", "🍽 Commande", "CanLaunchOrder", OnTableOrder);
        AddRowButton(actions, "ghost", "📋 Ouvrir", "IsOccupied", OnTableOpenOrder);
        AddRowButton(actions, "ghost", "🪑 Asseoir", "CanSeat", OnTableSeat);
        AddRowButton(actions, "ghost", "✓ Libérer", "CanFree", OnTableFree);
        ToolTip.SetTip(AddRowButton(actions, "ghost", "✎", "IsActive", OnEditTable), "Modifier la table");
        ToolTip.SetTip(AddRowButton(actions, "ghost", "🗑", "IsActive", OnDeleteTable), "Supprimer (ou archiver si elle a un historique)");

        var ligne = new Border
        {
            BorderBrush = this.FindResource("BorderBrush") as IBrush,
            BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(14, 8), Child = grille
        };
        // Archived tables are drawn at half opacity through OpaciteActive.
        ligne.Bind(OpacityProperty, new Binding("IsActive") { Converter = OpaciteActive });
        return ligne;
    }

    /// <summary>
    /// Reads the row object from the sender's Tag; it returns null when the sender is not a Control
    /// or the Tag has another type, and the handlers then do nothing.
    /// </summary>
    private static T? Ligne<T>(object? sender) where T : class => (sender as Control)?.Tag as T;

    /// <summary>
    /// Runs one API action and shows either the success text or the error text, then reloads in
    /// both cases so the lists match the server even after a failure.
    /// </summary>
    private async Task AgirAsync(Func<Task> action, string succes)
    {
        try { await action(); _statut.Text = succes; }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
        await LoadAsync();
    }

    /// <summary>
    /// Opens the editor on a new order tied to this table.
    /// </summary>
    private async void OnTableOrder(object? sender, RoutedEventArgs e)
    {
        if (Ligne<TableRow>(sender) is { } t) await OuvrirEditeurAsync(null, t.Table.Id);
    }

    /// <summary>
    /// Opens the table's current order, and does nothing when the table has none.
    /// </summary>
    private async void OnTableOpenOrder(object? sender, RoutedEventArgs e)
    {
        if (Ligne<TableRow>(sender)?.CurrentOrder is { } c) await OuvrirEditeurAsync(c, null);
    }

    private async void OnTableSeat(object? sender, RoutedEventArgs e) => await ChangerTableAsync(sender, TableStatus.Seated, "clients assis");

    private async void OnTableFree(object? sender, RoutedEventArgs e) => await ChangerTableAsync(sender, TableStatus.Available, "libérée");

    /// <summary>
    /// Sends a PUT with the new status for the row's table, then reports « Table code : text ».
    /// </summary>
    private async Task ChangerTableAsync(object? sender, TableStatus statut, string texte)
    {
        if (Ligne<TableRow>(sender) is not { } t) return;
        await AgirAsync(() => _api.SendTenantAsync<JsonElement>(HttpMethod.Put, $"restaurant/tables/{t.Table.Id}/status", new TableStatusRequestDto(statut)),
            $"Table {t.Code} : {texte}.");
    }

    /// <summary>
    /// Editing goes through the config view and does nothing when there is none.
    /// </summary>
    private void OnEditTable(object? sender, RoutedEventArgs e)
    {
        if (Ligne<TableRow>(sender) is { } t) _config?.Modifier(t.Table);
    }

    private async void OnDeleteTable(object? sender, RoutedEventArgs e)
    {
        if (Ligne<TableRow>(sender) is not { } t) return;
        // Asks for confirmation first; declining sends nothing.
        if (!await ConfirmerSuppression.DemanderAsync(this, "Supprimer la table", $"Supprimer la table {t.Code} ? Une table qui a des commandes est archivée.", "Supprimer")) return;
        await AgirAsync(() => _api.SendTenantAsync<JsonElement?>(HttpMethod.Delete, $"restaurant/tables/{t.Table.Id}"), $"Table {t.Code} retirée de la salle.");
    }

    // ---------- Commandes et cuisine ----------

    private async Task OuvrirEditeurAsync(RestaurantOrder? commande, Guid? tableId)
    {
        // The modal dialog needs a top-level Window as owner; without one, the method returns
        // without opening anything.
        if (TopLevel.GetTopLevel(this) is not Window fenetre) return;
        // Waits until the editor closes, then reloads so that saved or sent changes appear in
        // every tab.
        await new RestaurantOrderEditorWindow(_api, commande, tableId).ShowDialog(fenetre);
        await LoadAsync();
    }

    private async void OnOpenOrder(object? sender, RoutedEventArgs e)
    {
        if (Ligne<RestaurantOrderRow>(sender) is { } c) await OuvrirEditeurAsync(c.Order, null);
    }

    /// <summary>
    /// The step name becomes the last segment of the order's URL: send, ready or serve.
    /// </summary>
    private async void OnSendToKitchen(object? sender, RoutedEventArgs e) => await EtapeAsync(sender, "send", "envoyée en cuisine");

    private async void OnMarkReady(object? sender, RoutedEventArgs e) => await EtapeAsync(sender, "ready", "prête");

    private async void OnServe(object? sender, RoutedEventArgs e) => await EtapeAsync(sender, "serve", "servie");

    private async Task EtapeAsync(object? sender, string etape, string texte)
    {
        if (Ligne<RestaurantOrderRow>(sender) is not { } c) return;
        await AgirAsync(() => _api.SendTenantAsync<RestaurantOrder>(HttpMethod.Post, $"restaurant/orders/{c.Order.Id}/{etape}"),
            $"Commande {c.OrderNumber} {texte}.");
    }

    /// <summary>
    /// Voiding always goes through the reason prompt, and the reason travels in the request body.
    /// </summary>
    private void OnVoidOrder(object? sender, RoutedEventArgs e)
    {
        if (Ligne<RestaurantOrderRow>(sender) is not { } c) return;
        MontrerMotif($"Annuler la commande {c.OrderNumber}", "Annuler la commande", async motif =>
        {
            await _api.SendTenantAsync<RestaurantOrder>(HttpMethod.Post, $"restaurant/orders/{c.Order.Id}/void", new VoidOrderRequestDto(motif));
            return $"Commande {c.OrderNumber} annulée.";
        });
    }

    /// <summary>Fenêtre par-dessus l'écran qui demande un motif (obligatoire) avant l'action.</summary>
    private void MontrerMotif(string titre, string bouton, Func<string, Task<string>> action)
    {
        // The prompt has its own error line, so a failure is shown inside the overlay and the
        // overlay stays open.
        var motif = ModuleUi.Champ("Motif *", 520);
        var erreur = LectureUi.Texte("", true);
        ShowOverlay(new StackPanel
        {
            Spacing = 10,
            Children =
            {
                ModuleUi.Titre(titre), motif, erreur,
                ModuleUi.Ligne(
                    ModuleUi.Bouton(bouton, async (_, _) =>
                    {
                        // A blank or whitespace-only reason is refused before the action runs; a
                        // valid reason is trimmed.
                        if (string.IsNullOrWhiteSpace(motif.Text)) { erreur.Text = "Le motif est obligatoire."; return; }
                        // The action returns the status text to show, and the overlay closes only
                        // after it succeeds.
                        try { _statut.Text = await action(motif.Text.Trim()); OnOverlayClosed(); }
                        catch (Exception ex) { erreur.Text = AccesReserve.Texte(ex); }
                    }, primaire: true),
                    ModuleUi.Bouton("Fermer", (_, _) => OnOverlayClosed()))
            }
        });
    }

    /// <summary>
    /// Fetches the server's bill lines before opening the overlay; on failure, the error goes to
    /// the status line and no overlay opens.
    /// </summary>
    private async void OnBill(object? sender, RoutedEventArgs e)
    {
        if (Ligne<RestaurantOrderRow>(sender) is not { } c) return;
        try
        {
            var lignes = await _api.GetTenantAsync<List<RestaurantBillLineDto>>($"restaurant/orders/{c.Order.Id}/bill") ?? new();
            ShowOverlay(Addition(c.Order, lignes));
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    /// <summary>L'addition : lignes, taxes, pourboire suggéré (15, 18 ou 20 % avant taxes) et encaissement.</summary>
    private Control Addition(RestaurantOrder o, List<RestaurantBillLineDto> lignes)
    {
        // Tip entry and payment mode; the French mode labels follow the same order as the codes
        // sent at close.
        var pourboire = ModuleUi.Champ("Pourboire ($)", 140);
        var mode = new ComboBox { Width = 180, ItemsSource = new[] { "comptant", "débit", "crédit", "autre" }, SelectedIndex = 0 };
        var erreur = LectureUi.Texte("", true);
        // Tips are based on the amount after discount and before taxes.
        var avantTaxes = o.Subtotal - o.Discount;
        var suggestions = ModuleUi.Ligne(new[] { 15m, 18m, 20m }.Select(p =>
        {
            // Each suggestion is rounded to cents, with halves rounded away from zero. On 70.30
            // before taxes, 15 % is 10.545 and becomes 10.55, 18 % is 12.654 and becomes 12.65,
            // and 20 % is 14.06.
            var montant = Math.Round(avantTaxes * p / 100m, 2, MidpointRounding.AwayFromZero);
            // Clicking a suggestion writes its amount into the tip field with a dot and two
            // decimals.
            return (Control)ModuleUi.Bouton($"{p} % ({RestaurantFr.Money(montant)})", (_, _) => pourboire.Text = montant.ToString("0.00", CultureInfo.InvariantCulture));
        }).ToArray());
        var encaisser = ModuleUi.Bouton("Encaisser", async (_, _) =>
        {
            // A blank tip counts as zero, and an unparsable or negative tip is refused.
            if (!LectureUi.Saisie(string.IsNullOrWhiteSpace(pourboire.Text) ? "0" : pourboire.Text, out var tip) || tip < 0)
            { erreur.Text = "Pourboire invalide."; return; }
            // Takes the API code at the selected index; with no selection, index -1 is raised to
            // 0, which sends Cash.
            var code = new[] { "Cash", "Debit", "Credit", "Other" }[Math.Max(0, mode.SelectedIndex)];
            try
            {
                var r = await _api.SendTenantAsync<RestaurantCloseResultDto>(HttpMethod.Post, $"restaurant/orders/{o.Id}/close", new CloseOrderRequestDto(code, tip));
                // The status line shows the mode in French, the closed total and the invoice
                // number, followed by any warnings returned by the server.
                _statut.Text = $"Commande {o.OrderNumber} encaissée ({RestaurantFr.Mode(code)}) : {RestaurantFr.Money(r.Order.Total)}, facture {r.InvoiceNumber}."
                    + string.Concat(r.Warnings.Select(w => " " + w));
                OnOverlayClosed();
            }
            catch (Exception ex) { erreur.Text = AccesReserve.Texte(ex); }
        }, primaire: true);
        // The total before tip is the subtotal minus the discount plus all taxes, so 80 − 10 +
        // 10.47 gives 80.47.
        return new StackPanel
        {
            Spacing = 8,
            Children =
            {
                ModuleUi.Titre($"Addition — {o.OrderNumber} ({new RestaurantOrderRow(o).TableLabel})"),
                new ItemsControl { ItemTemplate = RestaurantOrderEditorWindow.BillLineTemplate(), ItemsSource = lignes.Select(l => new BillLineRow(l)).ToList() },
                LectureUi.Texte($"Sous-total {RestaurantFr.Money(o.Subtotal)} · rabais {RestaurantFr.Money(o.Discount)} · TPS {RestaurantFr.Money(o.GstTotal)} · TVQ {RestaurantFr.Money(o.QstTotal)}"),
                new TextBlock { Text = "Total avant pourboire : " + RestaurantFr.Money(o.Subtotal - o.Discount + o.TaxTotal), FontWeight = FontWeight.Bold },
                ModuleUi.Note("Pourboire suggéré (sur le montant avant taxes ; il n'est jamais taxé) :"),
                suggestions,
                ModuleUi.Ligne(pourboire, mode),
                erreur,
                ModuleUi.Ligne(encaisser, ModuleUi.Bouton("Fermer", (_, _) => OnOverlayClosed()))
            }
        };
    }

    // ---------- Transactions de caisse ----------

    private Control LignePos(PosRow p)
    {
        // Builds one register transaction row: the number, the total in its own brush, then the
        // details. A cancelled sale adds its cancel text, and a cancellable one gets a button.
        var total = new TextBlock { Text = p.TotalText, Foreground = p.TotalBrush, FontWeight = FontWeight.Bold, Width = 110 };
        var ligne = ModuleUi.Ligne(new TextBlock { Text = p.Number, FontWeight = FontWeight.SemiBold, Width = 120 }, total, LectureUi.Texte(p.Detail));
        if (p.IsCancelled) ligne.Children.Add(LectureUi.Texte(p.CancelText, true));
        if (p.CanCancel)
            ligne.Children.Add(ModuleUi.Bouton("Annuler la vente", (_, _) => MontrerMotif($"Annuler la vente {p.Number}", "Annuler la vente", async motif =>
            {
                // Cancelling a sale also goes through the reason prompt, which posts the reason to
                // the transaction's cancel endpoint.
                await _api.SendTenantAsync<PosTransaction>(HttpMethod.Post, $"pos/transactions/{p.Tx.Id}/cancel", new PosCancelRequest(motif));
                return $"Vente {p.Number} annulée.";
            })));
        return ligne;
    }
}
