/*
 * Builds, in code, the visual for one patient-list row: a seven-column grid of text cells bound to
 * properties of the row's data item, plus a delete button, inside a border drawn only along the
 * bottom. AddCell creates each cell, binds it and places it in its column, then returns it so the
 * caller can restyle it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

public partial class MedicalClinicView : UserControl
{
    /// <summary>Builds one row of the patient list; the delete button carries the row's item in its Tag.</summary>
    private Control BuildPatientRow()
    {
        // The two star columns split leftover width 2 to 1.5, after the five fixed columns take
        // 160+120+120+70+60 = 530 units.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("2*,160,120,120,70,1.5*,60")
        };

        var name = AddCell(grid, 0, new Binding("FullName"));
        name.FontWeight = FontWeight.SemiBold;

        var recordNumber = AddCell(grid, 1, new Binding("RamqNumber"));
        recordNumber.FontFamily = new FontFamily("Consolas, monospace");

        // StringFormat renders the bound value as year-month-day.
        AddCell(grid, 2, new Binding("RamqExpiryDate") { StringFormat = "{0:yyyy-MM-dd}" });
        AddCell(grid, 3, new Binding("BirthDate") { StringFormat = "{0:yyyy-MM-dd}" });
        AddCell(grid, 4, new Binding("Sex"));

        var notes = AddCell(grid, 5, new Binding("PrimaryDoctorName"));
        // The "as" cast leaves Foreground null if the resource is not a brush.
        notes.Foreground = this.FindResource("TextSecondaryBrush") as IBrush;

        var delete = new Button
        {
            Content = "🗑",
            Padding = new Thickness(6, 4, 6, 4)
        };
        delete.Classes.Add("ghost");
        delete.Click += OnDeletePatient;
        // A path-less Binding sets Tag to the row's DataContext itself, which is how
        // OnDeletePatient learns the item.
        delete[!Control.TagProperty] = new Binding();
        Grid.SetColumn(delete, 6);
        grid.Children.Add(delete);

        return new Border
        {
            BorderBrush = this.FindResource("BorderBrush") as IBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(14, 10, 14, 10),
            Child = grid
        };
    }

    private static TextBlock AddCell(Grid grid, int column, Binding binding)
    {
        var cell = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // The ! indexer binds Text against the inherited DataContext.
        cell[!TextBlock.TextProperty] = binding;
        Grid.SetColumn(cell, column);
        grid.Children.Add(cell);
        return cell;
    }
}
