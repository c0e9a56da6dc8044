/*
 * Loads bank-debit proposals for payroll remittances from the tenant API and shows them as cards
 * grouped by the "confiance" field into exact, probable and weak matches. Render fills _exactes
 * with the transaction IDs of exact, applicable entries, and that list drives the apply button's
 * state and label. ApplyAsync asks for confirmation, posts those IDs in one batch, and lists a
 * report line for each item. It then reloads the proposals through LoadAsync. Every operation
 * started by a click or by the constructor is stored in LastTask so outside code can await it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Paiements de remises : reconnaît, dans les
/// débits bancaires non comptabilisés, ceux qui correspondent à une remise
/// DAS (fédérale, Québec, CNESST) ou à une paie nette, puis applique les
/// correspondances exactes. C'est une comptabilité de rattrapage : la banque
/// a déjà exécuté le virement, le grand livre rejoint la banque sans
/// décaissement. Aucune transmission gouvernementale.
/// </summary>
public sealed class RemittancePaymentsPanel : UserControl
{
    /// <summary>
    /// Holds the task from the constructor's first load or from the latest button click. The click
    /// handlers discard their tasks, so this is the only way to await them.
    /// </summary>
    public Task? LastTask { get; private set; }

    /// <summary>
    /// Confirmation des écritures en lot. Laissée à la main de l'appelant pour
    /// rester testable sans fenêtre à l'écran.
    /// </summary>
    public Func<string, string, Task<bool>>? Confirm { get; set; }

    private readonly Button _refreshBtn = new() { Name = "RemitRefreshBtn", Content = "↻  Actualiser" };
    /// <summary>
    /// Starts disabled. Only LoadAsync's finally block turns it on, and only when _exactes is
    /// non-empty.
    /// </summary>
    private readonly Button _applyBtn = new() { Name = "RemitApplyBtn", Content = "Appliquer les exactes", Classes = { "ft-primary" }, IsEnabled = false };
    private readonly TextBlock _status;
    private readonly TextBlock _error;
    private readonly StackPanel _list;
    private readonly StackPanel _result;

    /// <summary>Correspondances exactes chargées au dernier rafraîchissement.</summary>
    private readonly List<Guid> _exactes = new();

    /// <summary>
    /// Read-only accessors that expose the internal controls and the number of applicable exact
    /// matches to outside code.
    /// </summary>
    public Button RefreshBtn => _refreshBtn;
    public Button ApplyBtn => _applyBtn;
    public TextBlock StatusText => _status;
    public TextBlock ErrorText => _error;
    public StackPanel ResultPanel => _result;
    public int ExactesCount => _exactes.Count;

    /// <summary>
    /// fr-CA culture shared by M for amounts and by Card for dates.
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    public RemittancePaymentsPanel()
    {
        _status = new TextBlock
        {
            Name = "RemitStatusText",
            FontSize = 12,
            Foreground = Brush.Parse("#5A6675"),
            TextWrapping = Avalonia.Media.TextWrapping.Wrap
        };
        // Hidden until ShowError reveals it. LoadAsync and ApplyAsync hide it again when they
        // start.
        _error = new TextBlock
        {
            Name = "RemitErrorText",
            FontSize = 12,
            Foreground = Brush.Parse("#C0392B"),
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            IsVisible = false
        };
        _list = new StackPanel { Name = "RemitList", Spacing = 8 };
        _result = new StackPanel { Name = "RemitResult", Spacing = 4 };
        Name = "RemittancePaymentsPanel";

        var stack = new StackPanel { Spacing = 12 };
        stack.Children.Add(ModuleViewHelper.H2("Paiements de remises"));
        stack.Children.Add(ModuleViewHelper.Hint(
            "Débits bancaires non comptabilisés qui correspondent exactement à une remise de paie (DAS fédérale, " +
            "Revenu Québec, CNESST) ou à une paie nette. « Appliquer les exactes » enregistre au grand livre un " +
            "virement que votre banque a déjà exécuté : le logiciel ne paie rien et ne transmet rien au " +
            "gouvernement. Les correspondances probables ou faibles ne sont jamais appliquées automatiquement. " +
            "Ce bouton applique les exactes que vous avez sous les yeux, même si l'application automatique des " +
            "rapprochements est désactivée : ce réglage ne gouverne que l'étape automatique des règles bancaires."));
        var bar = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        bar.Children.Add(_applyBtn);
        bar.Children.Add(_refreshBtn);
        stack.Children.Add(bar);
        stack.Children.Add(_status);
        stack.Children.Add(_error);
        // _result is added above _list, so a batch report sits above the reloaded proposals.
        stack.Children.Add(_result);
        stack.Children.Add(_list);

        Content = ModuleViewHelper.BuildCard(stack, 22);

        // Neither handler awaits its task. Both LoadAsync and ApplyAsync catch their own
        // exceptions and report them in the panel.
        _refreshBtn.Click += (_, _) => LastTask = LoadAsync();
        _applyBtn.Click += (_, _) => LastTask = ApplyAsync();

        // The first load starts during construction, and both buttons stay disabled until it
        // finishes.
        LastTask = LoadAsync();
    }

    private void ShowError(string m) { _error.Text = "❌  " + m; _error.IsVisible = true; }

    /// <summary>
    /// Returns "" when the element is not an object, the property is missing, or its value is not a
    /// string. This lets callers test Length &gt; 0 instead of checking for null.
    /// </summary>
    private static string Str(JsonElement e, string p) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() ?? ""
            : "";

    /// <summary>
    /// Returns 0m when the element is not an object, the property is missing, or its value is not a
    /// JSON number. A missing amount therefore shows as 0,00 $.
    /// </summary>
    private static decimal Dec(JsonElement e, string p) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.Number
            ? v.GetDecimal()
            : 0m;

    /// <summary>
    /// True only for the JSON literal true. A missing property, false, a string or a number all
    /// give false.
    /// </summary>
    private static bool Bool(JsonElement e, string p) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(p, out var v) &&
        v.ValueKind == JsonValueKind.True;

    /// <summary>
    /// Formats with two decimals and fr-CA grouping, then appends " $". For example, 1234.5 is
    /// shown as 1 234,50 $ with a decimal comma.
    /// </summary>
    private static string M(decimal v) => v.ToString("N2", Fr) + " $";

    /// <summary>
    /// An empty or unrecognised type code falls through to the "no payroll match" label.
    /// </summary>
    private static string TypeLabel(string t) => t switch
    {
        "RemiseARC" => "Remise DAS — Agence du revenu du Canada",
        "RemiseRQ" => "Remise DAS — Revenu Québec",
        "RemiseCNESST" => "Remise — CNESST",
        "PaieNette" => "Paie nette (dépôt aux employés)",
        _ => "Aucune correspondance de paie"
    };

    // ── Chargement de la proposition batch ──────────────────────────────

    public async Task LoadAsync()
    {
        // Both buttons are disabled while the request runs, so neither a second load nor an apply
        // can start mid-load.
        _refreshBtn.IsEnabled = false;
        _applyBtn.IsEnabled = false;
        _error.IsVisible = false;
        _status.Text = "⏳  Chargement des propositions...";
        try
        {
            using var http = NewHttp();
            var r = await http.GetAsync($"{ApiBase()}/api/tenant/payroll/remittances/bank-proposals");
            // On a failure status, the early return still passes through finally. _exactes keeps
            // whatever the last successful Render put in it.
            if (!r.IsSuccessStatusCode)
            {
                _status.Text = "";
                ShowError(await PaieCommun.DecrireAsync(r));
                return;
            }
            var j = await r.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(j);
            // Render must finish before doc is disposed at the end of this scope, because
            // JsonElement values are only valid while their document is alive. Card copies every
            // string out before returning.
            Render(doc.RootElement);
        }
        catch (Exception ex)
        {
            _status.Text = "";
            ShowError(PaieCommun.Decrire(ex));
        }
        finally
        {
            _refreshBtn.IsEnabled = true;
            // Apply is enabled only when at least one applicable exact match was collected.
            _applyBtn.IsEnabled = _exactes.Count > 0;
        }
    }

    private void Render(JsonElement root)
    {
        // Clearing both collections keeps the displayed cards and the ID list in step with the
        // latest response.
        _list.Children.Clear();
        _exactes.Clear();
        // A missing or non-array "propositions" property is treated as an empty list.
        List<JsonElement> arr = root.TryGetProperty("propositions", out var a) && a.ValueKind == JsonValueKind.Array
            ? a.EnumerateArray().ToList()
            : new List<JsonElement>();

        (string cle, string titre, string couleur)[] groupes =
        {
            ("Exacte", "Exactes", "#27AE60"),
            ("Probable", "Probables", "#B9770E"),
            ("Faible", "Faibles", "#9AA5B1")
        };
        // Entries whose "confiance" is none of the three keys get no card. They are still counted
        // in arr.Count in the status line.
        foreach (var (cle, titre, couleur) in groupes)
        {
            var items = arr.Where(x => Str(x, "confiance") == cle).ToList();
            _list.Children.Add(new TextBlock
            {
                Text = $"{titre.ToUpperInvariant()} ({items.Count})",
                FontSize = 11,
                FontWeight = FontWeight.Bold,
                LetterSpacing = 2,
                Foreground = Brush.Parse(couleur),
                Margin = new Avalonia.Thickness(0, 6, 0, 0)
            });
            if (items.Count == 0)
            {
                _list.Children.Add(ModuleViewHelper.Hint(cle switch
                {
                    "Exacte" => "Aucune correspondance exacte à appliquer.",
                    "Probable" => "Aucune correspondance probable.",
                    _ => "Aucune correspondance faible."
                }));
                continue;
            }
            foreach (var e in items)
            {
                // An exact card is always shown, but its ID is queued only when "appliquable" is
                // true and "transactionId" parses as a Guid.
                if (cle == "Exacte" && Bool(e, "appliquable") &&
                    Guid.TryParse(Str(e, "transactionId"), out var tid))
                {
                    _exactes.Add(tid);
                }
                _list.Children.Add(Card(e, couleur, cle));
            }
        }
        // The button label carries the count, for example "Appliquer les exactes (3)".
        _applyBtn.Content = _exactes.Count > 0
            ? $"Appliquer les exactes ({_exactes.Count})"
            : "Appliquer les exactes";
        // For example, 5 proposals of which 2 are applicable exact matches give "5 proposition(s)
        // : 2 exacte(s) applicable(s).".
        _status.Text = arr.Count == 0
            ? "Aucun débit bancaire en attente ne correspond à une remise de paie."
            : $"{arr.Count} proposition(s) : {_exactes.Count} exacte(s) applicable(s).";
    }

    /// <summary>
    /// Builds one proposal card: a header with the label and amount, a line with date, account and
    /// description, then an optional summary, debit lines, warnings and a manual-handling note. The
    /// group colour marks the left border.
    /// </summary>
    private static Border Card(JsonElement g, string couleur, string confiance)
    {
        var stack = new StackPanel { Spacing = 3 };

        // The label takes the star column and can wrap. The amount keeps its natural width in the
        // Auto column.
        var entete = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        // The period is appended only when the "periode" string is non-empty.
        entete.Children.Add(new TextBlock
        {
            Text = Str(g, "periode").Length > 0
                ? TypeLabel(Str(g, "type")) + " — période " + Str(g, "periode")
                : TypeLabel(Str(g, "type")),
            FontWeight = FontWeight.Bold,
            Foreground = Brush.Parse("#0F2A47"),
            TextWrapping = Avalonia.Media.TextWrapping.Wrap
        });
        var montant = new TextBlock
        {
            // Le montant du débit est affiché en valeur absolue.
            Text = M(Math.Abs(Dec(g, "montant"))),
            FontWeight = FontWeight.Bold,
            Foreground = Brush.Parse("#0F2A47")
        };
        Grid.SetColumn(montant, 1);
        entete.Children.Add(montant);
        stack.Children.Add(entete);

        // The date is parsed with the invariant culture and redisplayed as day, abbreviated French
        // month and year. If parsing fails, the raw string is shown as is.
        string date = DateTime.TryParse(Str(g, "date"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d.ToString("d MMM yyyy", Fr)
            : Str(g, "date");
        stack.Children.Add(new TextBlock
        {
            Text = $"{date} • {Str(g, "compte")} • {Str(g, "description")}",
            FontSize = 12,
            Foreground = Brush.Parse("#5A6675"),
            TextWrapping = Avalonia.Media.TextWrapping.Wrap
        });

        string resume = Str(g, "resume");
        if (resume.Length > 0)
        {
            stack.Children.Add(new TextBlock
            {
                Text = resume,
                FontSize = 12,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                Foreground = Brush.Parse("#0F2A47")
            });
        }
        // Each debit line shows its amount as received, sign included. Only the header amount is
        // made absolute.
        if (g.TryGetProperty("debits", out var dd) && dd.ValueKind == JsonValueKind.Array)
        {
            foreach (var ecr in dd.EnumerateArray())
            {
                stack.Children.Add(new TextBlock
                {
                    Text = $"   Débit {Str(ecr, "compte")} {Str(ecr, "libelle")} : {M(Dec(ecr, "montant"))}",
                    FontSize = 11,
                    Foreground = Brush.Parse("#5A6675")
                });
            }
        }
        // GetString throws on an element that is not a string or null. That exception leaves
        // Render and is reported by LoadAsync's catch block.
        if (g.TryGetProperty("avertissements", out var warns) && warns.ValueKind == JsonValueKind.Array)
        {
            foreach (var w in warns.EnumerateArray())
            {
                stack.Children.Add(new TextBlock
                {
                    Text = "⚠ " + w.GetString(),
                    FontSize = 12,
                    Foreground = Brush.Parse("#B9770E"),
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap
                });
            }
        }
        // Probable and weak matches get a note saying they must be posted by hand.
        if (confiance != "Exacte")
        {
            stack.Children.Add(new TextBlock
            {
                Text = "Non appliquée automatiquement : à comptabiliser à la main dans le rapprochement bancaire après vérification.",
                FontSize = 11,
                Foreground = Brush.Parse("#9AA5B1"),
                TextWrapping = Avalonia.Media.TextWrapping.Wrap
            });
        }

        // Only the left border is drawn, 3 pixels wide, in the group colour.
        return new Border
        {
            BorderBrush = Brush.Parse(couleur),
            BorderThickness = new Avalonia.Thickness(3, 0, 0, 0),
            Background = Brush.Parse("#F7F9FB"),
            Padding = new Avalonia.Thickness(12, 8),
            CornerRadius = new Avalonia.CornerRadius(4),
            Child = stack
        };
    }

    // ── Application du lot des exactes ──────────────────────────────────

    /// <summary>
    /// Boîte de confirmation montrée tant que l'appelant n'en fournit pas une.
    /// </summary>
    private async Task<bool> DefaultConfirm(string titre, string message)
    {
        // The result is null when the panel is not hosted in a Window.
        var parent = TopLevel.GetTopLevel(this) as Window;
        var dlg = new Window
        {
            Title = titre,
            Width = 520,
            SizeToContent = Avalonia.Controls.SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        // Only the confirm button sets ok. Closing the window or pressing cancel leaves it false.
        bool ok = false;
        var panel = new StackPanel { Margin = new Avalonia.Thickness(24), Spacing = 14 };
        panel.Children.Add(new TextBlock { Text = message, TextWrapping = Avalonia.Media.TextWrapping.Wrap });
        var boutons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        var annuler = new Button { Content = "Annuler" };
        annuler.Click += (_, _) => dlg.Close();
        var confirmer = new Button { Content = "Comptabiliser", Classes = { "ft-primary" } };
        confirmer.Click += (_, _) => { ok = true; dlg.Close(); };
        boutons.Children.Add(annuler);
        boutons.Children.Add(confirmer);
        panel.Children.Add(boutons);
        dlg.Content = panel;

        // Without an owner window, Show returns at once and ok is still false, so the method
        // reports a cancellation.
        if (parent is not null) await dlg.ShowDialog(parent);
        else dlg.Show();
        return ok;
    }

    // ── Application (POST du lot des IDs exacts) ────────────────────────

    public async Task ApplyAsync()
    {
        // Does nothing when no applicable exact match is queued.
        if (_exactes.Count == 0) return;
        var confirm = Confirm ?? DefaultConfirm;
        var titre = "Appliquer les exactes";
        var message = $"Comptabiliser {_exactes.Count} paiement(s) de remise de paie dont la correspondance est exacte ?\n\n" +
                      "Chaque virement a déjà été exécuté par votre banque ; seule l'écriture au grand livre est ajoutée. Rien n'est transmis au gouvernement.";
        // When the user declines, only the status changes. The buttons and the result panel are
        // left as they are.
        if (!await confirm(titre, message))
        {
            _status.Text = "Annulé : rien n'a été comptabilisé.";
            return;
        }

        _refreshBtn.IsEnabled = false;
        _applyBtn.IsEnabled = false;
        _error.IsVisible = false;
        _result.Children.Clear();
        _status.Text = "⏳  Comptabilisation...";
        try
        {
            using var http = NewHttp();
            // The body is {"transactionIds": [...]}, built from a copy of the queued IDs.
            var r = await http.PostAsJsonAsync(
                $"{ApiBase()}/api/tenant/payroll/remittances/bank-proposals/apply",
                new { transactionIds = _exactes.ToList() });
            if (!r.IsSuccessStatusCode)
            {
                _status.Text = "";
                ShowError($"Rien n'a été comptabilisé : {await PaieCommun.DecrireAsync(r)}");
                return;
            }
            var j = await r.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(j);
            var root = doc.RootElement;
            // Both counts go through Dec and are cast to int, so a missing field shows as 0.
            _result.Children.Add(new TextBlock
            {
                Text = $"Résultat du lot : {(int)Dec(root, "comptabilisees")} comptabilisée(s) sur {(int)Dec(root, "demandees")} demandée(s).",
                FontWeight = FontWeight.Bold,
                Foreground = Brush.Parse("#0F2A47"),
                TextWrapping = Avalonia.Media.TextWrapping.Wrap
            });
            if (root.TryGetProperty("rapports", out var rapports) && rapports.ValueKind == JsonValueKind.Array)
            {
                foreach (var rap in rapports.EnumerateArray())
                {
                    bool comptabilisee = Bool(rap, "comptabilisee");
                    bool deja = Bool(rap, "dejaComptabilisee");
                    string ecriture = Str(rap, "ecriture");
                    // "comptabilisee" together with "dejaComptabilisee" means the item was already
                    // posted. "comptabilisee" alone means it was posted now, and anything else
                    // means it was not posted.
                    string etat = comptabilisee ? (deja ? "déjà comptabilisée" : "comptabilisée") : "NON comptabilisée";
                    _result.Children.Add(new TextBlock
                    {
                        Text = $"{(comptabilisee ? "✅" : "❌")}  {etat}{(ecriture.Length > 0 ? " — écriture " + ecriture : "")} : {Str(rap, "message")}",
                        FontSize = 12,
                        TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                        Foreground = Brush.Parse(comptabilisee ? "#27AE60" : "#C0392B")
                    });
                }
            }
            _status.Text = "Lot terminé. La liste est rechargée.";
        }
        catch (Exception ex)
        {
            _status.Text = "";
            ShowError($"Rien n'a été comptabilisé : {PaieCommun.Decrire(ex)}");
        }
        finally
        {
            // Apply is not re-enabled here. On the paths that reach the reload below, LoadAsync
            // sets it.
            _refreshBtn.IsEnabled = true;
        }
        // Les rapports du lot restent affichés après le rechargement.
        var rapportsAffiches = _result.Children.ToList();
        await LoadAsync();
        if (_result.Children.Count == 0)
        {
            foreach (var c in rapportsAffiches) _result.Children.Add(c);
        }
    }

    /// <summary>
    /// Each call creates a new client with a 120-second timeout, which the caller disposes through
    /// its using statement. The bearer header is added only when the access token is non-empty.
    /// </summary>
    private static HttpClient NewHttp()
    {
        var http = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
        if (!string.IsNullOrEmpty(AppState.Current.AccessToken))
        {
            http.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", AppState.Current.AccessToken);
        }
        return http;
    }

    /// <summary>
    /// Trimming the trailing slashes keeps a base URL that ends in "/" from producing "//" before
    /// "/api".
    /// </summary>
    private static string ApiBase() => AppState.Current.ApiBaseUrl.TrimEnd('/');
}
