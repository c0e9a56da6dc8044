/*
 * Adds restaurant tables or edits the one passed to Modifier, using one small form. The _table
 * field selects the mode: null means POST a new table, a table means PUT to that table's id. After
 * a successful save the form returns to add mode and raises Enregistree so the owner can refresh
 * its list.
 */
using Avalonia.Controls;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Gestion de la salle : ajouter une table, ou modifier celle choisie par ✎ dans la liste.</summary>
public sealed class RestaurantConfigView : UserControl
{
    private readonly TextBox _code = ModuleUi.Champ("Code *", 120);
    private readonly TextBox _zone = ModuleUi.Champ("Section (ex. Terrasse)", 200);
    private readonly TextBox _places = ModuleUi.Champ("Places", 90);
    private readonly TextBlock _statut = LectureUi.Texte("");
    private readonly Button _enregistrer;
    /// <summary>
    /// Null in add mode; in edit mode this holds the same instance given to Modifier, and saving
    /// writes the form values into it.
    /// </summary>
    private RestaurantTable? _table;

    /// <summary>
    /// Settable, so the owner can supply its own client in place of the default one.
    /// </summary>
    public TenantApiClient ApiClient { get; set; } = new(AppState.Current);

    /// <summary>Une table a été ajoutée ou modifiée.</summary>
    public event Action? Enregistree;

    public RestaurantConfigView()
    {
        _enregistrer = ModuleUi.Bouton("+ Ajouter la table", OnEnregistrer, primaire: true);
        Content = new StackPanel
        {
            Spacing = 6,
            Children = { ModuleUi.Titre("Gestion de la salle"), ModuleUi.Ligne(_code, _zone, _places, _enregistrer), _statut }
        };
    }

    /// <summary>Met la table dans le formulaire ; l'enregistrement la modifie au lieu d'en ajouter une.</summary>
    public void Modifier(RestaurantTable table)
    {
        _table = table;
        _code.Text = table.Code;
        _zone.Text = table.Zone;
        _places.Text = table.Capacity.ToString();
        // The button caption changes to show the next save updates this table.
        _enregistrer.Content = "Enregistrer la table";
        _statut.Text = $"Modification de la table {table.Code}.";
    }

    private async void OnEnregistrer(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_code.Text)) { _statut.Text = "Le code de la table est obligatoire."; return; }
        // Seats must be a whole number of at least 1; "0" or "abc" are refused before anything is
        // changed.
        if (!int.TryParse(_places.Text?.Trim(), out var places) || places < 1) { _statut.Text = "Nombre de places invalide."; return; }
        // In edit mode the fields are written into the edited instance before the request, so they
        // keep the new values even if the request fails.
        var table = _table ?? new RestaurantTable();
        table.Code = _code.Text.Trim();
        table.Zone = _zone.Text?.Trim();
        table.Capacity = places;
        try
        {
            // The server's reply is not used; the status and the reset below work from the local
            // object.
            if (_table is null) await ApiClient.SendTenantAsync<RestaurantTable>(HttpMethod.Post, "restaurant/tables", table);
            else await ApiClient.SendTenantAsync<RestaurantTable>(HttpMethod.Put, $"restaurant/tables/{table.Id}", table);
            _statut.Text = $"Table {table.Code} enregistrée.";
            // Back to add mode only on success; after a failure the form stays in edit mode with
            // its values.
            _table = null;
            _code.Text = _zone.Text = _places.Text = "";
            _enregistrer.Content = "+ Ajouter la table";
            Enregistree?.Invoke();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }
}
