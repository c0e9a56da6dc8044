/*
 * Builds the recurring-template dialog, prefilled from an existing template or with defaults for a
 * new one. The constructor creates every input, the line editor with its header, the subtotal, the
 * error text and the Save and Cancel buttons, then lays them out in one scrollable column. The
 * input controls are stored in fields so that the save, cancel and add-line handlers can read
 * them. At least one line row always exists when the dialog opens.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

internal sealed partial class RecurringTemplateDialog
{
    private readonly Button _saveButton;

    /// <summary>Nouveau modèle (<paramref name="source"/> nul) ou modification d'un modèle existant ; ShowDialog&lt;bool&gt; rend true une fois enregistré.</summary>
    public RecurringTemplateDialog(TenantApiClient api, RecurringInvoiceTemplate? source = null)
    {
        _api = api;
        _source = source;
        Title = source is null ? "Nouveau modèle récurrent" : $"Modèle « {source.Name} »";
        Width = 760; Height = 720; MinWidth = 620;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        // Local helper: one item per value with the value in Tag, preselecting the item whose Tag
        // equals choisi; when none matches, nothing is selected.
        ComboBox Choix<T>(IEnumerable<T> valeurs, Func<T, string> libelle, T choisi) where T : notnull
        {
            var combo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
            foreach (var v in valeurs) combo.Items.Add(new ComboBoxItem { Content = libelle(v), Tag = v });
            combo.SelectedItem = combo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => Equals(i.Tag, choisi));
            return combo;
        }

        _nameBox = new TextBox { Name = "NameBox", Text = source?.Name, PlaceholderText = "ex. Entretien mensuel" };
        _customerPicker = new PartyPicker { Kind = PartyKind.Customer, PlaceholderText = "Chercher un client…" };
        // Selection of the template's customer starts here and is not awaited, so the picker can
        // fill in after the window appears.
        if (source is not null) _ = _customerPicker.SelectByIdAsync(source.CustomerId, false);
        // A new template defaults to monthly frequency and active status.
        _frequencyCombo = Choix(RecurringText.Frequencies, RecurringText.FrequencyLabel, source?.Frequency ?? RecurringFrequency.Monthly);
        _statusCombo = Choix(RecurringText.Statuses, RecurringText.StatusLabel, source?.Status ?? RecurringStatus.Active);
        _startPicker = new DatePicker { SelectedDate = ModuleFormParts.ToOffset(source?.StartDate ?? DateTime.Today) };
        _endPicker = new DatePicker { SelectedDate = ModuleFormParts.ToOffset(source?.EndDate) };
        _nextRunPicker = new DatePicker { SelectedDate = ModuleFormParts.ToOffset(source?.NextRunDate ?? DateTime.Today) };
        // Payment terms range from 0 to 365 days and default to 30.
        _termsNum = new NumericUpDown { Minimum = 0, Maximum = 365, Value = source?.PaymentTermsDays ?? 30, FormatString = "0" };
        // Only CAD, USD and EUR are offered; a template in another currency opens with no currency
        // selected.
        _currencyCombo = Choix(new[] { "CAD", "USD", "EUR" }, c => c, source?.Currency ?? "CAD");
        _notesBox = new TextBox { Text = source?.Notes, AcceptsReturn = true, Height = 60, TextWrapping = TextWrapping.Wrap };
        _linesPanel = new StackPanel { Spacing = 4 };
        _subtotalText = new TextBlock { FontWeight = FontWeight.SemiBold, HorizontalAlignment = HorizontalAlignment.Right };
        _error = new TextBlock { Foreground = Brush.Parse("#C0392B"), TextWrapping = TextWrapping.Wrap };
        // Handlers are attached here, once, when the dialog is built.
        _saveButton = new Button { Content = "💾 Enregistrer", Classes = { "primary" } };
        _saveButton.Click += OnSave;
        var annuler = new Button { Content = "Annuler", Classes = { "ghost" } };
        annuler.Click += OnCancelClick;
        var ajouter = new Button { Content = "+ Ligne", Classes = { "ghost" } };
        ajouter.Click += OnAddLineClick;

        // Five columns; the four header cells below cover the first four.
        var entete = new Grid { ColumnDefinitions = new ColumnDefinitions("*,70,100,100,34"), ColumnSpacing = 6 };
        AddHeaderCell(entete, "Description", 0, TextAlignment.Left);
        AddHeaderCell(entete, "Qté", 1, TextAlignment.Right);
        AddHeaderCell(entete, "Prix unit.", 2, TextAlignment.Right);
        AddHeaderCell(entete, "Total", 3, TextAlignment.Right);
        // Copies each existing line into an editable row; a new template, or one without lines,
        // gets a single empty row.
        foreach (var l in source?.Lines ?? []) AddLine(l);
        if (_lines.Count == 0) AddLine(null);

        // Fields appear in the order of this list: name and customer, frequency/status/currency,
        // the three dates, terms, lines with subtotal, notes, error, then the buttons.
        Content = new ScrollViewer
        {
            Content = new StackPanel
            {
                Margin = new Thickness(24, 18), Spacing = 10,
                Children =
                {
                    ModuleFormParts.Columns(ModuleFormParts.Field("Nom du modèle *", _nameBox), ModuleFormParts.Field("Client *", _customerPicker)),
                    ModuleFormParts.Columns(ModuleFormParts.Field("Fréquence", _frequencyCombo), ModuleFormParts.Field("Statut", _statusCombo), ModuleFormParts.Field("Devise", _currencyCombo)),
                    ModuleFormParts.Columns(ModuleFormParts.Field("Début *", _startPicker), ModuleFormParts.Field("Prochaine génération *", _nextRunPicker), ModuleFormParts.Field("Fin", _endPicker)),
                    ModuleFormParts.Field("Conditions de paiement (jours)", _termsNum),
                    entete, _linesPanel, ajouter, _subtotalText,
                    ModuleFormParts.Field("Notes", _notesBox), _error,
                    new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { annuler, _saveButton } },
                },
            },
        };
    }
}
