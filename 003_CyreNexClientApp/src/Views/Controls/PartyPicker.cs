using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Controls;

public enum PartyKind { Customer, Vendor }

/// <summary>Tiers donné au sélecteur par l'écran qui l'héberge (voir PartyPicker.Customers).</summary>
public sealed class PartyOption
{
    public Guid Id { get; set; }
    public string Display { get; set; } = "";
    public string? Subtitle { get; set; }
    public PartyKind Kind { get; set; }
}

public sealed class PartySelectionChangedEventArgs(Guid? newId) : EventArgs
{
    public Guid? NewId { get; } = newId;
}

/// <summary>
/// Recherche d'un client ou d'un fournisseur (nom, numéro, ville, téléphone) parmi ceux du serveur ;
/// la liste se charge à l'affichage du contrôle.
/// </summary>
public sealed class PartyPicker : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly AutoCompleteBox _box = new() { FilterMode = AutoCompleteFilterMode.Custom, MinimumPrefixLength = 0 };
    private List<PartyItem> _items = new();
    private Task? _chargement;
    private bool _silence;

    public PartyKind Kind { get; set; } = PartyKind.Customer;
    public string? PlaceholderText { get => _box.PlaceholderText; set => _box.PlaceholderText = value; }
    public Guid? SelectedId => (_box.SelectedItem as PartyItem)?.Id;
    public event EventHandler<PartySelectionChangedEventArgs>? SelectedPartyChanged;

    /// <summary>
    /// Clinique médicale : seuls les clients sans dossier patient sont proposés. Le sélecteur ne lit alors pas la
    /// liste du serveur ; l'écran la donne par Customers puis Reload.
    /// </summary>
    public bool WithoutMedicalPatient { get; set; }

    public List<PartyOption> Customers { get; set; } = new();

    /// <summary>Affiche la liste donnée par Customers.</summary>
    public void Reload()
    {
        _chargement = Task.CompletedTask;
        _items = Customers.Select(o => new PartyItem { Id = o.Id, Name = o.Display, Email = o.Subtitle }).ToList();
        _box.ItemsSource = _items;
    }

    public PartyPicker()
    {
        _box.HorizontalAlignment = HorizontalAlignment.Stretch;
        _box.ItemFilter = (recherche, o) => o is PartyItem p && (string.IsNullOrWhiteSpace(recherche)
            || new[] { p.Name, p.Number, p.City, p.Phone, p.Mobile }.Any(t => t?.Contains(recherche.Trim(), StringComparison.OrdinalIgnoreCase) == true));
        _box.ItemTemplate = new FuncDataTemplate<PartyItem>((p, _) => new StackPanel
        {
            Children =
            {
                new TextBlock { Text = p?.DisplayText, FontWeight = FontWeight.SemiBold },
                new TextBlock { Text = p?.Details, FontSize = 11, IsVisible = p?.HasDetails == true },
            },
        });
        _box.SelectionChanged += (_, _) =>
        {
            if (!_silence) SelectedPartyChanged?.Invoke(this, new PartySelectionChangedEventArgs(SelectedId));
        };
        Content = _box;
        AttachedToVisualTree += (_, _) => _chargement ??= WithoutMedicalPatient ? Task.CompletedTask : LoadAsync();
    }

    /// <summary>(Re)lit les clients ou les fournisseurs du serveur ; un échec laisse la liste vide.</summary>
    public async Task LoadAsync()
    {
        try
        {
            var parties = Kind == PartyKind.Vendor
                ? (await _api.GetTenantAsync<List<Vendor>>("vendors"))?.Cast<Party>()
                : (await _api.GetTenantAsync<List<Customer>>("customers"))?.Cast<Party>();
            _items = (parties ?? []).Select(PartyItem.From).Where(p => p.IsActive).OrderBy(p => p.Name).ToList();
        }
        catch (Exception ex) { _items = new(); ToastService.Error("Liste non chargée : " + ex.Message); }
        _box.ItemsSource = _items;
    }

    /// <summary>Sélectionne la fiche de cet identifiant, en chargeant la liste au besoin.</summary>
    public async Task SelectByIdAsync(Guid id, bool raiseEvent = true)
    {
        await (_chargement ??= LoadAsync());
        if (_items.All(p => p.Id != id)) await LoadAsync();
        Choisir(_items.FirstOrDefault(p => p.Id == id), raiseEvent);
    }

    public void Clear(bool raiseEvent = true) => Choisir(null, raiseEvent);

    private void Choisir(PartyItem? item, bool raiseEvent)
    {
        _silence = !raiseEvent;
        _box.SelectedItem = item;
        if (item is null) _box.Text = "";
        _silence = false;
    }
}
