/*
 * Builds one commission table row in code: a Border with only a bottom edge, holding a 40-pixel
 * Grid whose eight columns bind by property name to the row's data context. CommissionRow fills
 * the columns through AddCell, which binds a TextBlock with an optional format, and AddAmountCell,
 * which layers currency format and right alignment on AddCell.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CyreNex.Client.App.Views.Modules;

public partial class SalonView : UserControl
{
    private partial class RowTemplates
    {
        public static object CommissionRow(IServiceProvider serviceProvider)
        {
            var row = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(14, 0, 14, 0)
            };

            // ProvideValue may hand back either a binding, which must be attached with Bind, or
            // the brush value itself, which is set directly; the branch covers both.
            var borderBrush = new StaticResourceExtension("BorderBrush").ProvideValue(serviceProvider);
            if (borderBrush is BindingBase brushBinding)
                row.Bind(Border.BorderBrushProperty, brushBinding);
            else
                row.SetValue(Border.BorderBrushProperty, borderBrush);

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("2*,120,120,80,120,120,120,90"),
                Height = 40
            };
            row.Child = grid;

            var name = AddCell(grid, 0, "EmployeeName");
            name.FontWeight = FontWeight.SemiBold;

            AddCell(grid, 1, "PeriodStart", "{0:yyyy-MM-dd}");
            AddCell(grid, 2, "PeriodEnd", "{0:yyyy-MM-dd}");
            AddCell(grid, 3, "AppointmentCount");

            // The cells need no Row setting because the grid has a single implicit row.
            AddAmountCell(grid, 4, "ServicesRevenue");

            var netDue = AddAmountCell(grid, 5, "CommissionAmount");
            netDue.FontWeight = FontWeight.Bold;
            // The colour is a fixed value rather than a resource lookup like the border brush.
            netDue.Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(4280790624U));

            AddAmountCell(grid, 6, "TipsTotal");

            // It is disabled so the tick only shows IsPaid and cannot be toggled.
            var hasClosure = new CheckBox
            {
                IsEnabled = false,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(hasClosure, 7);
            hasClosure.Bind(CheckBox.IsCheckedProperty, new Binding("IsPaid"));
            grid.Children.Add(hasClosure);

            return row;
        }

        private static TextBlock AddCell(Grid grid, int column, string path, string? format = null)
        {
            var cell = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(cell, column);
            var binding = new Binding(path);
            // With no format the bound value's own string form is shown.
            if (format != null)
                binding.StringFormat = format;
            cell.Bind(TextBlock.TextProperty, binding);
            grid.Children.Add(cell);
            return cell;
        }

        private static TextBlock AddAmountCell(Grid grid, int column, string path)
        {
            // C2 uses the current culture's currency with two decimals, so 1234.5 shows as
            // $1,234.50 under en-US.
            var cell = AddCell(grid, column, path, "{0:C2}");
            cell.HorizontalAlignment = HorizontalAlignment.Right;
            cell.Margin = new Thickness(0, 0, 12, 0);
            return cell;
        }
    }
}
