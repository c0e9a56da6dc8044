/*
 * A modal dialog that picks a body-shop part. The catalogue is searched when the window opens, and
 * selecting a result only pre-fills the number, brand and price boxes. Those boxes, with quantity
 * and the OEM check, are what Retenir reads, so a catalogue choice can still be edited or replaced
 * by manual entry. Closing with null means cancel; closing with an AttachPartDto returns the
 * chosen part.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Pièce d'une ligne de carrosserie : les fiches du catalogue pour le véhicule et le panneau, ou une saisie à la
/// main. <c>ShowDialog&lt;AttachPartDto?&gt;</c> rend la pièce retenue (rien n'est commandé), null si on annule.
/// </summary>
public sealed class PartPickerWindow : Window
{
    private readonly ListBox _pieces = new() { Height = 260 };
    /// <summary>
    /// One status line shared by the catalogue result, search failures and the missing-number
    /// warning.
    /// </summary>
    private readonly TextBlock _etat = new() { FontSize = 12, TextWrapping = TextWrapping.Wrap, Foreground = ModuleCommun.Gris };
    private readonly TextBox _numero = new() { PlaceholderText = "N° de pièce" };
    private readonly TextBox _marque = new() { PlaceholderText = "Marque" };
    private readonly TextBox _prix = new() { PlaceholderText = "Prix unitaire" };
    /// <summary>
    /// Quantity is held between 1 and 99, whole numbers only.
    /// </summary>
    private readonly NumericUpDown _quantite = new() { Minimum = 1, Maximum = 99, Value = 1, FormatString = "0" };
    private readonly CheckBox _oem = new() { Content = "Pièce d'origine (OEM)" };
    /// <summary>
    /// Used as the part description when no catalogue row is selected.
    /// </summary>
    private readonly string _titre;

    public PartPickerWindow(TenantApiClient api, int year, string make, string model, string panelCode, string title)
    {
        _titre = title;
        Title = $"Pièce — {title}";
        Width = 720;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        // The tooltip is set only when FiabiliteDetail is non-empty.
        _pieces.ItemTemplate = new FuncDataTemplate<PieceCandidateDto>((p, _) => new TextBlock
        {
            Text = p is null ? "" : $"{p.NumeroLabel} · {p.Nom} · {p.MarqueLabel} · {p.CoteLabel} · {p.PrixLabel} {p.FiabiliteLabel}",
            [ToolTip.TipProperty] = p?.FiabiliteDetail is { Length: > 0 } d ? d : null
        });
        // Overwrites the boxes on each new selection. Brand takes Marque, not MarqueLabel, and a
        // null price clears the price box.
        _pieces.SelectionChanged += (_, _) =>
        {
            if (_pieces.SelectedItem is not PieceCandidateDto p) return;
            _numero.Text = p.NumeroLabel;
            _marque.Text = p.Marque;
            _prix.Text = p.Prix?.ToString("0.00");
        };
        var retenir = ModuleFormParts.OkButton("Rattacher la pièce");
        retenir.Click += (_, _) => Retenir();
        var annuler = ModuleFormParts.CancelButton();
        // Closes with null, which is what ShowDialog returns to the caller on cancel.
        annuler.Click += (_, _) => Close(null);
        Content = new StackPanel
        {
            Margin = new Thickness(20),
            Spacing = 8,
            Children =
            {
                ModuleViewHelper.H2($"{year} {make} {model} — {title} ({panelCode})"),
                _etat,
                _pieces,
                ModuleFormParts.Columns(ModuleFormParts.Field("N° DE PIÈCE", _numero), ModuleFormParts.Field("MARQUE", _marque),
                    ModuleFormParts.Field("PRIX UNITAIRE", _prix), ModuleFormParts.Field("QUANTITÉ", _quantite)),
                _oem,
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { annuler, retenir } }
            }
        };
        // The search runs after the window is shown. Any failure is written to _etat, and manual
        // entry stays available.
        Opened += async (_, _) =>
        {
            try
            {
                var r = await api.SearchPartsAsync(year, make, model, panelCode);
                _pieces.ItemsSource = r?.Pieces;
                // TrimEnd drops the trailing space when Avertissement is empty. Without a
                // catalogue, the server's message is shown, or else the default text.
                _etat.Text = r is { CatalogueDisponible: true }
                    ? $"{r.Total} pièce(s) au catalogue. {r.Avertissement}".TrimEnd()
                    : r?.Message ?? "Catalogue de pièces non installé : saisis la pièce à la main.";
            }
            catch (Exception ex) { _etat.Text = "Catalogue non consulté : " + ModuleFormParts.Friendly(ex); }
        };
    }

    private void Retenir()
    {
        // A part number is the only required field.
        if (string.IsNullOrWhiteSpace(_numero.Text))
        {
            _etat.Text = "Choisis une pièce du catalogue ou saisis son numéro.";
            return;
        }
        // IsAftermarket is the inverse of the OEM box. An unreadable price becomes null rather
        // than 0.
        Close(new AttachPartDto
        {
            PartNumber = _numero.Text.Trim(), Brand = string.IsNullOrWhiteSpace(_marque.Text) ? null : _marque.Text.Trim(),
            Description = (_pieces.SelectedItem as PieceCandidateDto)?.Nom ?? _titre,
            UnitPrice = ModuleFormParts.TryParseDecimal(_prix.Text, out var prix) ? prix : null,
            Quantity = (int)(_quantite.Value ?? 1), IsAftermarket = _oem.IsChecked != true
        });
    }
}
