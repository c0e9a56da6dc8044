/*
 * Builds, in code rather than XAML, the visual for one schedule entry: a bordered vertical stack
 * with a four-column summary header above an indented list of calendar slots. Every text and the
 * list are bound by property name, so values come from whatever data context the row receives at
 * runtime, and each slot is drawn by CalendarSlotRow with the same service provider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

public partial class SalonView : UserControl
{

    private partial class RowTemplates
    {
        public static object ScheduleRow(IServiceProvider serviceProvider)
        {
            // Only the bottom edge is drawn, so stacked rows are separated by single lines.
            var border = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(14, 10, 14, 10)
            };
            // The border colour comes from the BorderBrush resource lookup and updates if that
            // resource changes, for example on a theme switch.
            border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("BorderBrush"));

            var stack = new StackPanel { Spacing = 6 };
            border.Child = stack;

            // Only the first column stretches; the other three keep fixed widths of 110, 110 and
            // 120, so the figures line up across rows whatever the label length.
            var header = new Grid { ColumnDefinitions = new ColumnDefinitions("2*,110,110,120") };
            stack.Children.Add(header);

            var label = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(label, 0);
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            header.Children.Add(label);

            var appointments = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(appointments, 1);
            // StringFormat adds a suffix, so a count of 3 shows as "3 RDV".
            appointments.Bind(TextBlock.TextProperty, new Binding("AppointmentCount") { StringFormat = "{0} RDV" });
            appointments.Bind(TextBlock.ForegroundProperty, appointments.GetResourceObservable("TextSecondaryBrush"));
            header.Children.Add(appointments);

            var minutes = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(minutes, 2);
            minutes.Bind(TextBlock.TextProperty, new Binding("TotalMinutes") { StringFormat = "{0} min" });
            minutes.Bind(TextBlock.ForegroundProperty, minutes.GetResourceObservable("TextSecondaryBrush"));
            header.Children.Add(minutes);

            var revenue = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(revenue, 3);
            // C2 gives a currency with two decimals, so 45.5 shows as 45.50 with the current
            // culture's symbol.
            revenue.Bind(TextBlock.TextProperty, new Binding("TotalRevenue") { StringFormat = "{0:C2}" });
            header.Children.Add(revenue);

            var slots = new ItemsControl
            {
                Margin = new Thickness(16, 0, 0, 0),
                ItemTemplate = new FuncDataTemplate<SalonCalendarSlotDto>((_, _) => (Control)CalendarSlotRow(serviceProvider))
            };
            // If Slots is null, the list shows no items.
            slots.Bind(ItemsControl.ItemsSourceProperty, new Binding("Slots"));
            stack.Children.Add(slots);

            return border;
        }
    }
}
