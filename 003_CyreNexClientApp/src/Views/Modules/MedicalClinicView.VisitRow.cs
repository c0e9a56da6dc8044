/*
 * Builds the template for one row of the visit list: a padded border with a bottom rule around a
 * nine-column grid, where each cell is a trimmed text bound to a property of the row's
 * DataContext. Status and payer go through converters looked up as resources, and the three
 * amounts use currency formatting.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
namespace CyreNex.Client.App.Views.Modules;
public partial class MedicalClinicView : UserControl
{
    /// <summary>
    /// Ligne de la liste des visites : numéro, date, patient, médecin, statut, payeur et montants.
    /// </summary>
    private Control BuildVisiteRow()
    {
        var border = new Border
        {
            BorderBrush = this.FindResource("BorderBrush") as IBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(14, 10, 14, 10)
        };

        // Columns 0 to 8 must stay in step with the Cell calls below; the star columns split the
        // leftover width 2 : 1.5 between patient and professional.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("140,100,2*,1.5*,120,120,100,120,120")
        };
        border.Child = grid;

        // Adds the text to the grid itself; callers only restyle it. Paths resolve against the
        // row's DataContext.
        TextBlock Cell(int column, BindingBase binding)
        {
            var text = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(text, column);
            text.Bind(TextBlock.TextProperty, binding);
            grid.Children.Add(text);
            return text;
        }

        var numero = Cell(0, new Binding("VisitNumber"));
        numero.FontFamily = new FontFamily("Consolas, monospace");
        numero.FontSize = 11;

        // A fixed pattern shows the date the same in every culture.
        Cell(1, new Binding("VisitDate") { StringFormat = "{0:yyyy-MM-dd}" });

        var patient = Cell(2, new Binding("PatientName"));
        patient.FontWeight = FontWeight.SemiBold;

        Cell(3, new Binding("ProfessionalName"));

        // The converter is looked up once at build time; a missing or non-converter resource
        // leaves null, so the raw Status value is shown.
        Cell(4, new Binding("Status")
        {
            Converter = this.FindResource("StatutVisiteFr") as IValueConverter
        });

        var payeur = Cell(5, new Binding("PayerKind")
        {
            Converter = this.FindResource("PayeurFr") as IValueConverter
        });
        // Read once when the row is built, so later resource changes don't reach this cell.
        payeur.Foreground = this.FindResource("TextSecondaryBrush") as IBrush;

        // C2 uses the current culture's currency format with two decimals.
        var total = Cell(6, new Binding("TotalAmount") { StringFormat = "{0:C2}" });
        total.HorizontalAlignment = HorizontalAlignment.Right;
        total.FontWeight = FontWeight.Bold;

        var partAssureur = Cell(7, new Binding("PaidByPayer") { StringFormat = "{0:C2}" });
        partAssureur.HorizontalAlignment = HorizontalAlignment.Right;
        // Fixed colours rather than resources, so these two amount columns keep their colour
        // whatever theme applies.
        partAssureur.Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF27AE60));

        var partPatient = Cell(8, new Binding("PaidByPatient") { StringFormat = "{0:C2}" });
        partPatient.HorizontalAlignment = HorizontalAlignment.Right;
        partPatient.Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF2E86DE));

        // The border is returned rather than the grid so padding and the bottom rule wrap the
        // whole row.
        return border;
    }
}
