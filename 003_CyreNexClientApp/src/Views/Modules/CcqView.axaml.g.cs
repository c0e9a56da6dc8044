using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules
{
    public partial class CcqView : UserControl
    {
        private Control BuildTradeRow()
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("90,2*,130,110,100,50")
            };

            var codeText = new TextBlock
            {
                FontFamily = new FontFamily("Consolas, monospace"),
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            codeText.Bind(TextBlock.TextProperty, new ReflectionBinding("Code"));
            Grid.SetColumn(codeText, 0);
            grid.Children.Add(codeText);

            var nameText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
            Grid.SetColumn(nameText, 1);
            grid.Children.Add(nameText);

            var sectorText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            sectorText.Bind(TextBlock.TextProperty, new ReflectionBinding("SectorLabel"));
            Grid.SetColumn(sectorText, 2);
            grid.Children.Add(sectorText);

            var hourlyText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            hourlyText.Bind(TextBlock.TextProperty, new ReflectionBinding("HourlyRateText"));
            Grid.SetColumn(hourlyText, 3);
            grid.Children.Add(hourlyText);

            var contribText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            contribText.Bind(TextBlock.TextProperty, new ReflectionBinding("ContribRateText"));
            Grid.SetColumn(contribText, 4);
            grid.Children.Add(contribText);

            var deleteBtn = new Button
            {
                Content = "🗑",
                Padding = new Thickness(6, 2, 6, 2)
            };
            deleteBtn.Classes.Add("ghost");
            deleteBtn.Bind(Control.TagProperty, new ReflectionBinding("Id"));
            deleteBtn.Click += SupprimerMetier_Click;
            Grid.SetColumn(deleteBtn, 5);
            grid.Children.Add(deleteBtn);

            return new Border
            {
                BorderBrush = this.FindResource("BorderBrush") as IBrush,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(0, 10, 0, 10),
                Child = grid
            };
        }
    }
}
