/*
 * Shows an editable form of the custom fields for one document and saves the values back to the
 * tenant API. LoadForAsync stores the entity type and id. ReloadAsync then fetches the field
 * definitions with their current values and turns each JSON element into a row through
 * BuildFieldRow. Each row goes into _fields and its container into FieldsHost. Every row carries a
 * closure that reads its control's current value as a string, so OnSaveAll can gather all values
 * without knowing field types, send them in one PUT and reload on success. Reset clears this state
 * and shows a prompt instead.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Controls;

/// <summary>
/// Panneau de saisie des champs personnalisés d'un document.
///
/// Les définitions d'un type d'entité sont demandées à l'API, puis chaque
/// champ est rendu avec le contrôle adéquat
/// (TextBox / DatePicker / CheckBox / ComboBox, selon <see
/// cref="CustomFieldType"/>). Les contrôles des champs sont construits en
/// code-behind plutôt qu'en XAML, parce que les champs sont dynamiques
/// (nombre et type inconnus à la conception).
///
/// Un document non encore enregistré n'a pas d'identifiant : le panneau
/// affiche alors un message d'invite, à appeler <see
/// cref="LoadForAsync"/> une fois l'enregistrement terminé.
/// </summary>
public partial class CustomFieldsPanel : UserControl
{
    /// <summary>
    /// Pairs a field definition id with its rendered container and a reader for the control's
    /// current value. Source keeps the same JSON element deserialized as a CustomFieldRow.
    /// </summary>
    private sealed class FieldRow
    {
        public Guid DefinitionId { get; set; }
        public Control Container { get; set; } = null!;
        /// <summary>
        /// Defaults to returning null, so a row built without a reader would send no value for its
        /// definition.
        /// </summary>
        public Func<string?> GetValue { get; set; } = () => null;
        public CustomFieldRow Source { get; set; } = null!;
    }

    /// <summary>
    /// Rows are appended together with their containers, so this list follows the same order as
    /// FieldsHost's children.
    /// </summary>
    private readonly List<FieldRow> _fields = new();
    private int _entityType;
    /// <summary>
    /// Guid.Empty means no saved document, and OnSaveAll then returns without sending anything.
    /// </summary>
    private Guid _entityId;

    public CustomFieldsPanel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Demande les définitions de ce type d'entité et leurs valeurs
    /// existantes pour ce document.
    /// </summary>
    public async Task LoadForAsync(int entityType, Guid entityId)
    {
        // Both fields are set before reloading because ReloadAsync builds its request URL from
        // them.
        _entityType = entityType;
        _entityId = entityId;
        await ReloadAsync();
    }

    public void Reset(string message = "Enregistrez d'abord le document pour remplir ses champs personnalisés.")
    {
        // Emptying the id makes any later save a no-op until LoadForAsync is called again.
        _entityId = Guid.Empty;
        FieldsHost.Children.Clear();
        _fields.Clear();
        SaveBtn.IsVisible = false;
        EmptyText.IsVisible = true;
        EmptyText.Text = message;
    }

    private async Task ReloadAsync()
    {
        // Old rows are cleared before the request, so a failed load never leaves fields from a
        // previous document visible or saveable.
        FieldsHost.Children.Clear();
        _fields.Clear();
        SaveBtn.IsVisible = false;

        try
        {
            var state = AppState.Current;
            // A new client is created per load with a 15-second timeout, and the bearer token is
            // read from AppState at each call.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            http.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", state.AccessToken);
            var r = await http.GetAsync(
                $"{state.ApiBaseUrl}/api/tenant/custom-fields/values?entity={EntityName()}&entityId={_entityId}");
            if (!r.IsSuccessStatusCode)
            {
                EmptyText.IsVisible = true;
                EmptyText.Text = $"Champs personnalisés non chargés. {await CustomFieldsView.HttpErrorAsync(r)}";
                return;
            }

            var json = await r.Content.ReadFromJsonAsync<JsonElement>();
            // GetArrayLength throws if the body is not a JSON array, and the catch below then
            // shows the exception message.
            if (json.GetArrayLength() == 0)
            {
                EmptyText.IsVisible = true;
                EmptyText.Text = "Aucun champ personnalisé défini pour cette entité. Allez dans 🎨 Champs personnalisés pour en créer.";
                SaveBtn.IsVisible = false;
                return;
            }

            EmptyText.IsVisible = false;
            SaveBtn.IsVisible = true;

            // Counts elements that BuildFieldRow rejects. For example, 5 elements with 2 unknown
            // types give 3 rows, a visible save button and a message naming 2 hidden fields.
            var unsupported = 0;
            foreach (var el in json.EnumerateArray())
            {
                var row = BuildFieldRow(el);
                if (row is null)
                {
                    unsupported++;
                    continue;
                }
                _fields.Add(row);
                FieldsHost.Children.Add(row.Container);
            }

            if (unsupported > 0)
            {
                // The save button stays only if at least one row was built.
                SaveBtn.IsVisible = _fields.Count > 0;
                EmptyText.IsVisible = true;
                EmptyText.Text = $"{unsupported} champ(s) personnalisé(s) non affiché(s) : type non reconnu par cette version de l'application.";
            }
        }
        catch (Exception ex)
        {
            EmptyText.IsVisible = true;
            EmptyText.Text = $"Erreur : {ex.Message}";
        }
    }

    private FieldRow? BuildFieldRow(JsonElement el)
    {
        // GetProperty throws when definitionId, label or isRequired is absent. The exception
        // aborts the loop in ReloadAsync, and rows already added remain.
        var definitionId = el.GetProperty("definitionId").GetGuid();
        var label = el.GetProperty("label").GetString() ?? "";
        // An unknown or unparseable fieldType makes the whole element count as unsupported.
        if (!TryGetEnum<CustomFieldType>(el, "fieldType", out var type)) return null;
        // options, helpText and value are taken only when they are JSON strings. A null or any
        // other kind yields null.
        var options = el.TryGetProperty("options", out var opt) && opt.ValueKind == JsonValueKind.String
            ? opt.GetString()
            : null;
        var helpText = el.TryGetProperty("helpText", out var ht) && ht.ValueKind == JsonValueKind.String
            ? ht.GetString()
            : null;
        var required = el.GetProperty("isRequired").GetBoolean();
        var value = el.TryGetProperty("value", out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString()
            : null;

        var header = new TextBlock
        {
            Text = label + (required ? " *" : ""),
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            Foreground = Brush.Parse("#1B2733"),
        };

        Control control;
        Func<string?> get;

        switch (type)
        {
            case CustomFieldType.Text:
            case CustomFieldType.Url:
            case CustomFieldType.Email:
                var tb = new TextBox
                {
                    Text = value ?? "",
                    FontSize = 13,
                    PlaceholderText = type switch
                    {
                        CustomFieldType.Url => "https://…",
                        CustomFieldType.Email => "ex@email.com",
                        _ => "",
                    },
                };
                control = tb;
                // Blank or whitespace-only text is sent as null rather than as an empty string.
                get = () => string.IsNullOrWhiteSpace(tb.Text) ? null : tb.Text;
                break;
            case CustomFieldType.Number:
                // The number is kept as raw text with no parsing, so whatever is typed is sent as
                // is.
                var nb = new TextBox { Text = value ?? "", FontSize = 13, PlaceholderText = "0" };
                control = nb;
                get = () => string.IsNullOrWhiteSpace(nb.Text) ? null : nb.Text;
                break;
            case CustomFieldType.Date:
                DateTimeOffset? ddef = null;
                // The stored value is parsed with the current culture. A null or unparseable value
                // leaves the picker empty, and a parsed date is given a zero offset.
                if (DateTime.TryParse(value, out var dParsed))
                {
                    ddef = new DateTimeOffset(dParsed, TimeSpan.Zero);
                }
                var dp = new DatePicker { SelectedDate = ddef };
                control = dp;
                // Sends a zero-padded year-month-day string, or null when no date is picked.
                get = () => dp.SelectedDate?.ToString("yyyy-MM-dd");
                break;
            case CustomFieldType.Boolean:
                var cb = new CheckBox
                {
                    IsChecked = bool.TryParse(value, out var b) && b,
                    Content = "Oui",
                };
                control = cb;
                // Always sends "true" or "false" and never null, so an untouched box saves
                // "false".
                get = () => (cb.IsChecked ?? false).ToString().ToLowerInvariant();
                break;
            case CustomFieldType.Choice:
                var combo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
                // Options are pipe-separated and trimmed. For example, "A| B ||C" becomes A, B, C,
                // because empty entries are dropped.
                var items = (options ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries)
                    .Select(o => o.Trim()).ToList();
                combo.ItemsSource = items;
                // The stored value is selected only if it exactly matches a trimmed option.
                // Otherwise the combo starts empty, and saving sends null.
                if (!string.IsNullOrEmpty(value) && items.Contains(value))
                {
                    combo.SelectedItem = value;
                }
                control = combo;
                get = () => combo.SelectedItem as string;
                break;
            default:
                // Enum members without a case above are also reported as unsupported.
                return null;
        }

        var container = new StackPanel { Spacing = 4 };
        container.Children.Add(header);
        container.Children.Add(control);
        if (!string.IsNullOrWhiteSpace(helpText))
        {
            container.Children.Add(new TextBlock
            {
                Text = helpText,
                FontSize = 11,
                Foreground = Brush.Parse("#5A6675"),
            });
        }

        // Source is deserialized with the shared TenantApiClient.Json options.
        return new FieldRow { DefinitionId = definitionId, Container = container, GetValue = get, Source = el.Deserialize<CustomFieldRow>(TenantApiClient.Json)! };
    }

    private async void OnSaveAll(object? sender, RoutedEventArgs e)
    {
        // Without a saved document there is no entity id to attach values to.
        if (_entityId == Guid.Empty)
        {
            return;
        }

        // Disabling the button blocks a second submit while the request is pending; the finally
        // block restores it.
        SaveBtn.IsEnabled = false;
        SaveBtn.Content = "⏳…";

        try
        {
            var state = AppState.Current;
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            http.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", state.AccessToken);

            // Each reader runs now against the live controls. Cleared fields are included with a
            // null value rather than left out.
            var values = _fields
                .Select(f => new { definitionId = f.DefinitionId, value = f.GetValue() })
                .ToList();

            // Un seul round-trip avec toutes les valeurs, plutôt qu'un PUT
            // par champ.
            var body = new
            {
                entityId = _entityId,
                values,
            };
            var resp = await http.PutAsJsonAsync(
                $"{state.ApiBaseUrl}/api/tenant/custom-fields/values/bulk", body);

            if (resp.IsSuccessStatusCode)
            {
                ToastService.Show("✓ Champs personnalisés enregistrés", ToastKind.Info);
                // Reloading rebuilds the rows from the server's response, so the form shows what
                // was actually stored.
                await ReloadAsync();
            }
            else
            {
                var err = await CustomFieldsView.HttpErrorAsync(resp);
                ToastService.Error($"Champs non enregistrés. {err}");
            }
        }
        catch (Exception ex)
        {
            // Failures such as the 30-second timeout are shown as an Info toast, unlike HTTP
            // errors, which use ToastService.Error.
            ToastService.Show($"Erreur : {ex.Message}", ToastKind.Info);
        }
        finally
        {
            SaveBtn.IsEnabled = true;
            SaveBtn.Content = "💾 Enregistrer les champs";
        }
    }

    /// <summary>Nom du type d'entité tel que l'API l'attend (nom de l'enum, ou le nombre s'il est inconnu).</summary>
    private string EntityName()
    {
        // The int is cast to CustomFieldEntity and checked with Enum.IsDefined. A defined value
        // sends its member name, and any other sends its digits.
        return ((CustomFieldEntity)_entityType) switch
        {
            var v when Enum.IsDefined(v) => v.ToString(),
            _ => _entityType.ToString(),
        };
    }

    /// <summary>Lit une propriété JSON enum comme int ou "Nom" quelle que
    /// soit la casse.
    /// </summary>
    private static bool TryGetEnum<TEnum>(JsonElement el, string prop, out TEnum value) where TEnum : struct, Enum
    {
        // Sets the out value first so that every false return leaves it at default.
        value = default;
        if (el.ValueKind != JsonValueKind.Object || !el.TryGetProperty(prop, out var p))
        {
            return false;
        }
        switch (p.ValueKind)
        {
            case JsonValueKind.String:
                // IsDefined is needed because Enum.TryParse also accepts numeric strings, such as
                // "42", that map to no member.
                return Enum.TryParse(p.GetString()?.Trim(), ignoreCase: true, out value) && Enum.IsDefined(value);
            case JsonValueKind.Number:
                // TryGetInt32 fails for fractional numbers or values outside the int range, and
                // such elements are rejected.
                if (!p.TryGetInt32(out var n))
                {
                    return false;
                }
                var cast = (TEnum)Enum.ToObject(typeof(TEnum), n);
                if (!Enum.IsDefined(cast))
                {
                    return false;
                }
                value = cast;
                return true;
            default:
                return false;
        }
    }
}
