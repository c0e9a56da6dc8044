/*
 * Builds one bordered, eight-column row of text cells describing an overdue lease, each cell bound
 * by property name to the row's inherited data context. BuildOverdueLeaseRow lays out and styles
 * the columns, and CreateOverdueCell makes each bound cell.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform.Storage;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules
{
    public partial class RealEstateView : UserControl
    {
        private Control BuildOverdueLeaseRow()
        {
            var row = new Border
            {
                Padding = new Thickness(12, 8, 12, 8),
                BorderBrush = this.FindResource("BorderBrush") as IBrush,
                BorderThickness = new Thickness(1, 0, 1, 1)
            };

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("120,100,100,*,*,110,100,110")
            };
            // The Grid becomes the Border's single child, so the cells are added to it afterwards.
            row.Child = grid;

            grid.Children.Add(CreateOverdueCell(0, "LeaseNumber", false));
            grid.Children.Add(CreateOverdueCell(1, "PropertyCode", false));
            grid.Children.Add(CreateOverdueCell(2, "UnitLabel", false));
            grid.Children.Add(CreateOverdueCell(3, "TenantName", true));
            grid.Children.Add(CreateOverdueCell(4, "TenantEmail", true));
            grid.Children.Add(CreateOverdueCell(5, "DueDateText", false));

            var daysLate = CreateOverdueCell(6, "DaysLate", false);
            daysLate.Foreground = new ImmutableSolidColorBrush(0xFFE74C3C);
            daysLate.FontWeight = FontWeight.SemiBold;
            grid.Children.Add(daysLate);

            var outstanding = CreateOverdueCell(7, "OutstandingText", false);
            outstanding.FontWeight = FontWeight.SemiBold;
            grid.Children.Add(outstanding);

            return row;
        }

        private static TextBlock CreateOverdueCell(int column, string path, bool trim)
        {
            var cell = new TextBlock { FontSize = 13 };
            Grid.SetColumn(cell, column);
            // The binding has no source, so it resolves against the DataContext this cell
            // inherits, which must expose the given property.
            cell.Bind(TextBlock.TextProperty, new Binding(path));
            // Fixed-width columns are not trimmed, so long values there may be clipped.
            if (trim)
            {
                cell.TextTrimming = TextTrimming.CharacterEllipsis;
            }
            return cell;
        }
    }
}
