/*
 * A control that edits a document's lines as a stack of grids, one per DocumentLineRow. Each text
 * box, combo box and check box writes straight into its row and then calls Modifie. Modifie
 * recomputes every row, refreshes each displayed amount and raises LinesChanged. _rows and
 * _lignes.Children are kept in the same order, because Modifie matches them by index.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Converters;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Controls;

/// <summary>
/// Lignes d'un document : articles (prix unitaire ou prix total, remise %, taxable), titres de section et frais.
/// Chaque saisie recalcule la ligne par <see cref="DocumentMath.Compute"/> puis lève <see cref="LinesChanged"/> ;
/// les taxes sont celles que le document pose ensuite.
/// </summary>
public sealed class DocumentLinesEditor : UserControl
{
    /// <summary>
    /// Nine column widths. The header uses the first eight, and column 8 holds each row's remove
    /// button.
    /// </summary>
    private const string Colonnes = "90,*,70,120,90,70,70,100,34";
    /// <summary>
    /// fr-CA formatting writes quantities and prices with a decimal comma and money as "1 234,50
    /// $".
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");
    private readonly List<DocumentLineRow> _rows = new();
    private readonly StackPanel _lignes = new() { Spacing = 4 };

    public IReadOnlyList<DocumentLineRow> Lines => _rows;
    public event EventHandler? LinesChanged;

    public DocumentLinesEditor()
    {
        var entete = new Grid { ColumnDefinitions = new ColumnDefinitions(Colonnes), ColumnSpacing = 4 };
        var titres = new[] { "ARTICLE", "DESCRIPTION", "QTÉ", "MODE", "PRIX", "REMISE %", "TAXABLE", "MONTANT" };
        for (var i = 0; i < titres.Length; i++)
        {
            var t = new TextBlock { Text = titres[i] };
            t.Classes.Add("label");
            Grid.SetColumn(t, i);
            entete.Children.Add(t);
        }
        var boutons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        foreach (var (texte, genre) in new[] { ("+ Ligne", DocLineKind.Item), ("+ Titre de section", DocLineKind.Section), ("+ Frais", DocLineKind.Fee) })
        {
            var b = new Button { Content = texte, Padding = new Thickness(10, 4) };
            b.Classes.Add("ghost");
            // The new row is appended at the end, then recomputed and announced.
            b.Click += (_, _) => { Ajouter(new DocumentLineRow { Kind = genre }); Modifie(); };
            boutons.Children.Add(b);
        }
        Content = new StackPanel { Spacing = 6, Children = { entete, _lignes, boutons } };
        // Starts with one blank row, because SetLines adds one when the list is empty.
        SetLines([]);
    }

    /// <summary>Remplace les lignes affichées ; un document sans ligne en reçoit une vide.</summary>
    public void SetLines(IEnumerable<IDocumentLine> lines)
    {
        _rows.Clear();
        _lignes.Children.Clear();
        foreach (var l in lines) Ajouter(DocumentLineRow.From(l));
        // A blank row has the default kind and a quantity of 1.
        if (_rows.Count == 0) Ajouter(new DocumentLineRow());
        Modifie();
    }

    private void Ajouter(DocumentLineRow row)
    {
        _rows.Add(row);
        var grille = new Grid { ColumnDefinitions = new ColumnDefinitions(Colonnes), ColumnSpacing = 4 };
        var description = Boite(row.Description, row.Kind == DocLineKind.Section ? "Titre de section" : "Description", t => row.Description = t);
        Grid.SetColumn(description, 1);
        grille.Children.Add(description);
        var montant = new TextBlock { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right, FontWeight = FontWeight.SemiBold };
        if (row.Kind == DocLineKind.Section)
        {
            description.FontWeight = FontWeight.Bold;
            // A section title spans columns 1 to 7 and has no price controls. Its amount block is
            // never added to the grid, but it is still kept in Tag.
            Grid.SetColumnSpan(description, 7);
        }
        else
        {
            // The list index maps to the enum value: 0 is the unit price and 1 is the total price.
            var mode = new ComboBox { ItemsSource = new[] { "Prix unitaire", "Prix total" }, SelectedIndex = (int)row.PriceMode, HorizontalAlignment = HorizontalAlignment.Stretch };
            // Math.Max turns a cleared selection (-1) into 0, the unit price mode.
            mode.SelectionChanged += (_, _) => { row.PriceMode = (DocPriceMode)Math.Max(0, mode.SelectedIndex); Modifie(); };
            var taxable = new CheckBox { IsChecked = !row.IsTaxExempt, HorizontalAlignment = HorizontalAlignment.Center };
            // A checked box means taxable, so an unchecked or indeterminate box marks the line
            // exempt.
            taxable.IsCheckedChanged += (_, _) => { row.IsTaxExempt = taxable.IsChecked != true; Modifie(); };
            var champs = new Control[]
            {
                Boite(row.ItemCode, row.Kind == DocLineKind.Fee ? "Frais" : "N° article", t => row.ItemCode = t),
                Boite(row.Quantity.ToString("0.##", Fr), "1", t => row.Quantity = Nombre(t) ?? 0m),
                mode,
                Boite(row.Price.ToString("0.00", Fr), "0,00", t => row.Price = Nombre(t) ?? 0m),
                Boite(row.DiscountPercent?.ToString("0.##", Fr), "", t => row.DiscountPercent = Nombre(t)),
                taxable,
            };
            // Zip places the six controls in columns 0 and 2 to 6. Column 1 holds the description
            // and column 7 the amount.
            foreach (var (c, col) in champs.Zip(new[] { 0, 2, 3, 4, 5, 6 }))
            {
                Grid.SetColumn(c, col);
                grille.Children.Add(c);
            }
            Grid.SetColumn(montant, 7);
            grille.Children.Add(montant);
        }
        var retirer = new Button { Content = "✕", Padding = new Thickness(6, 3) };
        retirer.Classes.Add("ghost");
        // Removes the row and its grid together to keep the two lists aligned. The last row can be
        // removed, leaving no rows.
        retirer.Click += (_, _) => { _rows.Remove(row); _lignes.Children.Remove(grille); Modifie(); };
        Grid.SetColumn(retirer, 8);
        grille.Children.Add(retirer);
        // Tag keeps the amount block so Modifie can reach it through the grid at the same index.
        grille.Tag = montant;
        _lignes.Children.Add(grille);
    }

    private TextBox Boite(string? texte, string indice, Action<string> lire)
    {
        var boite = new TextBox { Text = texte ?? "", PlaceholderText = indice };
        // Every keystroke writes into the row and recalculates all lines.
        boite.TextChanged += (_, _) => { lire(boite.Text ?? ""); Modifie(); };
        return boite;
    }

    /// <summary>
    /// Returns null when FrDecimalConverter cannot parse the text.
    /// </summary>
    private static decimal? Nombre(string t) => FrDecimalConverter.TryParse(t, out var v) ? v : null;

    /// <summary>Recalcule chaque ligne, son montant affiché, et prévient le document.</summary>
    private void Modifie()
    {
        // Every row is recomputed on each change, not only the edited one.
        for (var i = 0; i < _rows.Count; i++)
        {
            DocumentMath.Compute(_rows[i]);
            // Shows the subtotal, for example 1234.5 as "1 234,50 $". Section amounts are written
            // to a block that is not displayed.
            if ((_lignes.Children[i] as Grid)?.Tag is TextBlock montant)
                montant.Text = _rows[i].LineSubtotal.ToString("C2", Fr);
        }
        // Also raised by SetLines, so loading a document notifies listeners once.
        LinesChanged?.Invoke(this, EventArgs.Empty);
    }
}
