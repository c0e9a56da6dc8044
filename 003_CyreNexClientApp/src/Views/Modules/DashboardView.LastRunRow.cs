/*
 * Builds one 28-pixel row of a run list in code rather than markup: a five-column grid whose text
 * cells bind by property name to whatever data context the row is given. The cells show start
 * time, status icon, project name, summary and detail. All columns but the fourth have a fixed
 * width. Secondary text colour comes from an application resource that is looked up when the row
 * is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Client.App.Services;
using CyreNex.Client.App.ViewModels;
using CyreNex.Client.App.ViewModels.Modules;
using System.Text.Json;

namespace CyreNex.Client.App.Views.Modules;

// Uses bound row templates for the run list.

public partial class DashboardView : UserControl
{
    private static IBrush? FindSecondaryBrush()
    {
        // Yields null when there is no current application, the key is missing or the resource is
        // not a brush; callers then leave the default foreground in place.
        return Application.Current?.FindResource("TextSecondaryBrush") as IBrush;
    }

    private static Control BuildLastRunRow()
    {
        // The fixed columns total 654 pixels and the star column takes what remains, so a
        // 1000-pixel-wide row gives the summary 346 pixels.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(130, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(24, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(300, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(200, GridUnitType.Pixel)),
            },
            Height = 28,
        };

        var startedAt = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily("Consolas, monospace"),
            FontSize = 11,
        };
        Grid.SetColumn(startedAt, 0);
        // Bindings are by name only, so a data context without StartedAtText leaves the cell empty
        // and nothing fails at compile time.
        startedAt.Bind(TextBlock.TextProperty, new Binding("StartedAtText"));
        if (FindSecondaryBrush() is IBrush startedAtBrush)
            startedAt.Foreground = startedAtBrush;
        grid.Children.Add(startedAt);

        var statusIcon = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12,
        };
        Grid.SetColumn(statusIcon, 1);
        statusIcon.Bind(TextBlock.TextProperty, new Binding("StatusIcon"));
        statusIcon.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));
        grid.Children.Add(statusIcon);

        var projectName = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0, 0, 12, 0),
        };
        Grid.SetColumn(projectName, 2);
        projectName.Bind(TextBlock.TextProperty, new Binding("ProjectName"));
        // Sharing StatusBrush with the icon keeps the project name and the icon in the same status
        // colour.
        projectName.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));
        grid.Children.Add(projectName);

        var summary = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0, 0, 12, 0),
        };
        Grid.SetColumn(summary, 3);
        summary.Bind(TextBlock.TextProperty, new Binding("Summary"));
        grid.Children.Add(summary);

        var detail = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetColumn(detail, 4);
        detail.Bind(TextBlock.TextProperty, new Binding("DetailText"));
        // The resource is looked up again for this cell, so each cell holds whatever brush the
        // resource gave at that moment.
        if (FindSecondaryBrush() is IBrush detailBrush)
            detail.Foreground = detailBrush;
        grid.Children.Add(detail);

        return grid;
    }
}
