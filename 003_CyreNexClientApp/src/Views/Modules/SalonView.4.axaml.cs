/*
 * Builds in code the row shown for one appointment in the list. The row is a nine-column grid of
 * text cells bound by path to the row's data context, plus action buttons, all wrapped in a
 * border. Brushes and the status converter come from FindResource lookups made while the row is
 * built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Liste des rendez-vous – Salon de Beauté
/// </summary>
public partial class SalonView : UserControl
{
    public SalonView()
    {
        // Loads the markup half of this partial class.
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Ligne d'un rendez-vous dans la liste.
    /// </summary>
    private Control BuildAppointmentRow()
    {
        // The three star columns share the width left after the fixed ones in the ratio
        // 1.6:1.3:1.8; for example, 470 px left gives 160, 130 and 180 px.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("150,1.6*,1.3*,1.8*,80,110,110,110,Auto"),
            Height = 42
        };

        // Local helper that captures grid. Each call makes a centred, ellipsis-trimmed TextBlock,
        // places it in the given column, binds its Text and adds it to the grid. It returns the
        // block so the caller can style it further.
        TextBlock Cell(int column, IBinding binding)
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

        var date = Cell(0, new Binding("Debut") { StringFormat = "{0:yyyy-MM-dd HH:mm}" });
        // A fixed-width font keeps the date digits aligned from row to row.
        date.FontFamily = new FontFamily("Consolas, monospace");
        date.FontSize = 11;

        var client = Cell(1, new Binding("Client.Nom"));
        client.FontWeight = FontWeight.SemiBold;

        Cell(2, new Binding("Prestation.Nom"));

        var employe = Cell(3, new Binding("Employe.Nom"));
        // If the resource is missing or is not a brush, the default foreground stays.
        if (this.FindResource("TextSecondaryBrush") is IBrush secondary)
            employe.Foreground = secondary;

        Cell(4, new Binding("DureeMinutes") { StringFormat = "{0} min" });

        // If EnumFr is not found as a converter, the cast gives null and the raw status text
        // shows.
        Cell(5, new Binding("Statut") { Converter = this.FindResource("EnumFr") as IValueConverter });

        // C2 uses the current culture's currency with two decimals.
        var prix = Cell(6, new Binding("Prix") { StringFormat = "{0:C2}" });
        prix.HorizontalAlignment = HorizontalAlignment.Right;
        prix.Margin = new Thickness(0, 0, 12, 0);
        prix.FontWeight = FontWeight.SemiBold;

        var acompte = Cell(7, new Binding("Acompte") { StringFormat = "{0:C2}" });
        acompte.HorizontalAlignment = HorizontalAlignment.Right;
        acompte.Margin = new Thickness(0, 0, 12, 0);
        acompte.Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF27AE60));

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Margin = new Thickness(0, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actions, 8);

        var complete = new Button
        {
            Content = "✓ Terminé",
            Padding = new Thickness(10, 4, 10, 4),
            FontSize = 11
        };
        complete.Classes.Add("primary");
        complete.Click += OnCompleteAppointment;
        // The button shows only when PeutTerminer turns the Statut value into true.
        complete.Bind(Visual.IsVisibleProperty, new Binding("Statut") { Converter = PeutTerminer });
        // An empty-path binding puts the whole row item into Tag, so the Click handler can read
        // the appointment from the sender.
        complete.Bind(Control.TagProperty, new Binding());
        actions.Children.Add(complete);

        var delete = new Button
        {
            Content = "🗑",
            Padding = new Thickness(6, 4, 6, 4)
        };
        delete.Classes.Add("ghost");
        delete.Click += OnDeleteAppointment;
        delete.Bind(Control.TagProperty, new Binding());
        actions.Children.Add(delete);

        grid.Children.Add(actions);

        // A bottom-only line separates rows; a missing BorderBrush resource leaves the border
        // brush null.
        return new Border
        {
            BorderBrush = this.FindResource("BorderBrush") as IBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(14, 0, 14, 0),
            Child = grid
        };
    }
}
