/*
 * Edits a recurring invoice template in a dialog window: header fields, a customer, dates, terms,
 * currency, notes and a grid of editable lines whose totals and subtotal update as quantity or
 * price text changes. AddLine builds each row, wires its events and keeps _lines and _linesPanel
 * in step, which both the subtotal and the save path read. OnSave validates the inputs in order
 * and stops at the first failure with a message in _error. Otherwise it builds a
 * RecurringInvoiceTemplate, sends it through TenantApiClient and closes with true; cancelling
 * closes with false.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.Views.Controls;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Dialogue de création ou d'édition d'un modèle de facturation récurrente.
/// </summary>
internal sealed partial class RecurringTemplateDialog : Window
{
    private readonly TenantApiClient _api;
    /// <summary>
    /// Template being edited, or null when creating; it supplies the Id, LastRunDate and the
    /// fallback frequency and status kept on save.
    /// </summary>
    private readonly RecurringInvoiceTemplate? _source;
    private readonly TextBox _nameBox;
    private readonly PartyPicker _customerPicker;
    private readonly ComboBox _frequencyCombo, _statusCombo;
    private readonly DatePicker _startPicker, _endPicker, _nextRunPicker;
    private readonly NumericUpDown _termsNum;
    private readonly ComboBox _currencyCombo;
    private readonly TextBox _notesBox;
    private readonly StackPanel _linesPanel;
    private readonly TextBlock _subtotalText, _error;
    /// <summary>
    /// One editor per visible row, in display order; must stay parallel with _linesPanel.Children,
    /// which AddLine and the remove handler update together.
    /// </summary>
    private readonly System.Collections.Generic.List<LineEditor> _lines = [];
    /// <summary>
    /// Set only after a successful save, so a caller can read it once the dialog has closed with
    /// true.
    /// </summary>
    public string? SavedName { get; private set; }

    /// <summary>
    /// en-tête de colonnes du tableau de lignes (droits = alignement des valeurs dessous).
    /// </summary>
    private static void AddHeaderCell(Grid grid, string text, int column, TextAlignment align)
    {
        TextBlock cell = new()
        {
            Text = text, FontSize = 11, FontWeight = FontWeight.SemiBold,
            Foreground = Brush.Parse("#5A6675"), TextAlignment = align
        };
        Grid.SetColumn(cell, column);
        grid.Children.Add(cell);
    }

    /// <summary>
    /// Appends a row, prefilled from an existing line when from is given (quantity shown with up to
    /// four decimals, price with two to four), otherwise empty with quantity "1". Product, tax code
    /// and account ids live only on the editor and are passed back unchanged on save.
    /// </summary>
    private void AddLine(RecurringInvoiceLine? from)
    {
        LineEditor line = new();
        if (from is not null)
        {
            line.Description.Text = from.Description;
            line.Quantity.Text = ModuleFormParts.FormatDecimal(from.Quantity, "0.####");
            line.Price.Text = ModuleFormParts.FormatDecimal(from.UnitPrice, "0.00##");
            line.ProductId = from.ProductId;
            line.TaxCodeId = from.TaxCodeId;
            line.AccountId = from.AccountId;
        }
        Button removeBtn = new() { Content = "✕", Classes = { "ghost" }, Padding = new Thickness(8, 4) };
        ToolTip.SetTip(removeBtn, "Retirer cette ligne");
        removeBtn.Click += (_, _) =>
        {
            // The count includes blank rows, so the last row can never be removed even if empty;
            // an error message is shown instead.
            if (_lines.Count <= 1)
            {
                _error.Text = "Le modèle doit garder au moins une ligne.";
                return;
            }
            _lines.Remove(line);
            _linesPanel.Children.Remove(line.Root);
            RefreshSubtotal();
        };
        // Each edit recomputes this row's total and then the whole subtotal, since the subtotal
        // sums every row.
        line.Quantity.TextChanged += (_, _) => { RefreshLineTotal(line); RefreshSubtotal(); };
        line.Price.TextChanged += (_, _) => { RefreshLineTotal(line); RefreshSubtotal(); };

        // Cellules dimensionnées comme les lignes de facture (Description *,70,100,100,34)
        // - Total : largeur fixe pour aligner les montants à droite sous leur en-tête.
        Grid row = new()
        {
            ColumnDefinitions = new ColumnDefinitions("*,70,100,100,34"), ColumnSpacing = 6
        };
        Grid.SetColumn(line.Description, 0);
        Grid.SetColumn(line.Quantity, 1);
        Grid.SetColumn(line.Price, 2);
        Grid.SetColumn(line.Total, 3);
        Grid.SetColumn(removeBtn, 4);
        row.Children.Add(line.Description);
        row.Children.Add(line.Quantity);
        row.Children.Add(line.Price);
        row.Children.Add(line.Total);
        row.Children.Add(removeBtn);
        // Root is stored so the remove handler can take this exact row out of the panel.
        line.Root = row;

        _lines.Add(line);
        _linesPanel.Children.Add(row);
        RefreshLineTotal(line);
        RefreshSubtotal();
    }

    /// <summary>
    /// Null when either text fails to parse; for example quantity 2,5 and price 100 give 250.
    /// </summary>
    private static decimal? LineAmount(LineEditor l) =>
        ModuleFormParts.TryParseDecimal(l.Quantity.Text, out var q)
        && ModuleFormParts.TryParseDecimal(l.Price.Text, out var p) ? q * p : null;

    private static void RefreshLineTotal(LineEditor l)
    {
        decimal? amount = LineAmount(l);
        l.Total.Text = amount is null ? "—" : ModuleFormParts.Money(amount.Value);
    }

    private void RefreshSubtotal()
    {
        // Rows whose amount can't be parsed are left out rather than blocking the sum, so the
        // subtotal reflects only rows that currently parse.
        decimal sub = _lines.Select(LineAmount).Where(a => a.HasValue).Sum(a => a!.Value);
        _subtotalText.Text = "Sous-total avant taxes : " + ModuleFormParts.Money(sub);
    }

    /// <summary>
    /// Shows the message and moves focus to the offending control when one is given; without a
    /// control, focus stays where it is.
    /// </summary>
    private void Fail(string message, Control? focus = null)
    {
        _error.Text = message;
        focus?.Focus();
    }

    /// <summary>
    /// Dates are compared by their Date part only. Validation order matters: the first failing
    /// check sets the message and returns, so later problems surface only after earlier ones are
    /// fixed.
    /// </summary>
    private async void OnSave(object? sender, RoutedEventArgs e)
    {
        _error.Text = "";
        string name = _nameBox.Text?.Trim() ?? "";
        if (name.Length == 0) { Fail("Le nom du modèle est requis.", _nameBox); return; }
        if (name.Length > 200) { Fail("Le nom ne peut pas dépasser 200 caractères.", _nameBox); return; }
        // An unset picker and an empty Guid both count as no customer.
        if (_customerPicker.SelectedId is not { } customerId || customerId == Guid.Empty)
        { Fail("Le client est requis."); return; }
        var start = _startPicker.SelectedDate?.Date;
        if (start is null) { Fail("La date de début est requise."); return; }
        var next = _nextRunPicker.SelectedDate?.Date;
        if (next is null) { Fail("La date de prochaine génération est requise."); return; }
        var end = _endPicker.SelectedDate?.Date;
        // The end date is optional and may equal the start; the next run date may also equal the
        // start but not precede it.
        if (end is not null && end < start) { Fail("La date de fin ne peut pas précéder la date de début."); return; }
        if (next < start) { Fail("La prochaine génération ne peut pas précéder la date de début."); return; }

        var lines = new System.Collections.Generic.List<RecurringInvoiceLine>();
        foreach (LineEditor l in _lines)
        {
            string desc = l.Description.Text?.Trim() ?? "";
            // A row with no description and a blank price is treated as unused and skipped,
            // whatever its quantity holds.
            if (desc.Length == 0 && string.IsNullOrWhiteSpace(l.Price.Text)) continue;
            if (desc.Length == 0) { Fail("Chaque ligne doit avoir une description.", l.Description); return; }
            if (!ModuleFormParts.TryParseDecimal(l.Quantity.Text, out decimal qty) || qty <= 0m)
            { Fail($"Ligne « {desc} » : la quantité doit être un nombre plus grand que 0 (ex. 1 ou 2,5).", l.Quantity); return; }
            if (!ModuleFormParts.TryParseDecimal(l.Price.Text, out decimal price) || price < 0m)
            { Fail($"Ligne « {desc} » : le prix unitaire doit être un montant positif ou nul (ex. 150 ou 99,95).", l.Price); return; }
            lines.Add(new RecurringInvoiceLine
            {
                Id = Guid.Empty, LineNumber = lines.Count + 1, Description = desc,
                Quantity = qty, UnitPrice = price,
                ProductId = l.ProductId, TaxCodeId = l.TaxCodeId, AccountId = l.AccountId
            });
        }
        if (lines.Count == 0) { Fail("Ajoute au moins une ligne avec une description."); return; }

        // When no combo item with a matching tag is selected, the previous value is kept, or
        // Monthly and Active for a new template.
        RecurringFrequency frequency = _source?.Frequency ?? RecurringFrequency.Monthly;
        if ((_frequencyCombo.SelectedItem as ComboBoxItem)?.Tag is RecurringFrequency fq) frequency = fq;
        RecurringStatus status = _source?.Status ?? RecurringStatus.Active;
        if ((_statusCombo.SelectedItem as ComboBoxItem)?.Tag is RecurringStatus st) status = st;

        RecurringInvoiceTemplate template = new()
        {
            Id = _source?.Id ?? Guid.Empty,
            Name = name,
            CustomerId = customerId,
            Frequency = frequency,
            Status = status,
            StartDate = start.Value,
            EndDate = end,
            NextRunDate = next.Value,
            LastRunDate = _source?.LastRunDate,
            PaymentTermsDays = (int)(_termsNum.Value ?? 30),
            Currency = (_currencyCombo.SelectedItem as ComboBoxItem)?.Tag as string ?? "CAD",
            Notes = string.IsNullOrWhiteSpace(_notesBox.Text) ? null : _notesBox.Text.Trim(),
            Lines = lines
        };

        // Disabled during the request so a second click can't send the template twice; it is
        // re-enabled only on failure.
        _saveButton.IsEnabled = false;
        try
        {
            await _api.SaveRecurringAsync(template);
            SavedName = name;
            Close(true);
        }
        catch (Exception ex)
        {
            // On failure the dialog stays open with the message so the user can correct the input
            // and retry.
            _error.Text = ModuleFormParts.Friendly(ex);
            _saveButton.IsEnabled = true;
        }
    }

    private void OnAddLineClick(object? sender, RoutedEventArgs e)
    {
        AddLine(null);
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Close(false);
    }

    /// <summary>
    /// Une ligne d'éditeur : trois saisies dans des cellules dimensionnées comme les
    /// lignes de facture ("*,70,100,100,34") pour que l'en-tête « Qté / Prix unit. /
    /// Total » tombe juste au-dessus de sa colonne.
    /// </summary>
    private sealed class LineEditor
    {
        /// <summary>
        /// Set by AddLine once the row grid exists.
        /// </summary>
        public Control Root { get; set; } = null!;

        /// <summary>Saisie de la description (remplit la colonne *).</summary>
        public TextBox Description { get; } = new() { PlaceholderText = "Description *" };

        /// <summary>Saisie de la quantité (colonne 70, droite).</summary>
        public TextBox Quantity { get; } = new() { Text = "1", TextAlignment = TextAlignment.Right };

        /// <summary>Saisie du prix unitaire (colonne 100, droite).</summary>
        public TextBox Price { get; } = new() { PlaceholderText = "0,00", TextAlignment = TextAlignment.Right };

        /// <summary>Montant calculé en lecture seule (colonne 100, droite).</summary>
        public TextBlock Total { get; } = new() { TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };

        public Guid? ProductId { get; set; }
        public Guid? TaxCodeId { get; set; }
        public Guid? AccountId { get; set; }
    }
}
