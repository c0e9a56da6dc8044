/*
 * Builds the controls for two item templates of the SMS view: a bordered grid row per message in
 * the list, and a checkbox per entry in the bulk-send list. Each template is a factory that makes
 * fresh controls, and every displayed value comes from bindings resolved against the item set as
 * their DataContext. Clicks go to the class's OnRetry and OnBulkToggled handlers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

public partial class SmsView : UserControl
{
    // ---------- Modèles de ligne ----------

    private IDataTemplate RowTemplate => new FuncDataTemplate<object>((_, _) => BuildRow());

    /// <summary>
    /// Like RowTemplate, each read builds a new template whose builder ignores its data and
    /// namespace arguments, so every item gets an identical control tree.
    /// </summary>
    private IDataTemplate BulkItemTemplate => new FuncDataTemplate<object>((_, _) => BuildBulkItem());

    // ---------- Render (liste) ----------

    private Control BuildRow()
    {
        var cell = new Border
        {
            BorderBrush = (IBrush?)Application.Current!.FindResource("BorderBrush"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            MinHeight = 40
        };

        // Five columns are fixed and the two 2* columns split the rest equally: at a width of
        // 1015, the fixed 130+170+100+90+125 take 615, leaving 200 each for message and error.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("130,170,100,2*,90,2*,125"),
            Margin = new Thickness(0, 6, 0, 6)
        };

        var date = new TextBlock
        {
            Margin = new Thickness(14, 0, 14, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily("Consolas, monospace"),
            FontSize = 11
        };
        date.Bind(TextBlock.TextProperty, new Binding("SentAtText"));
        Grid.SetColumn(date, 0);
        row.Children.Add(date);

        // Trimming keeps the number on one line within its 170 column, unlike the message and
        // error cells, whose wrapping can make the row taller than MinHeight 40.
        var mobile = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0, 0, 8, 0)
        };
        mobile.Bind(TextBlock.TextProperty, new Binding("MobileTel"));
        Grid.SetColumn(mobile, 1);
        row.Children.Add(mobile);

        var tache = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        tache.Bind(TextBlock.TextProperty, new Binding("TaskLabel"));
        Grid.SetColumn(tache, 2);
        row.Children.Add(tache);

        var msg = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 8, 0)
        };
        msg.Bind(TextBlock.TextProperty, new Binding("Message"));
        Grid.SetColumn(msg, 3);
        row.Children.Add(msg);

        var status = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        status.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));
        // The colour comes from the item too, so each status can show its own brush.
        status.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));
        Grid.SetColumn(status, 4);
        row.Children.Add(status);

        var err = new TextBlock
        {
            Foreground = (IBrush?)Application.Current!.FindResource("DangerBrush"),
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            Margin = new Thickness(0, 0, 8, 0)
        };
        err.Bind(TextBlock.TextProperty, new Binding("ErrorMsg"));
        Grid.SetColumn(err, 5);
        row.Children.Add(err);

        var retry = new Button
        {
            Content = "↻ Réessayer",
            VerticalAlignment = VerticalAlignment.Center
        };
        retry.Classes.Add("ghost");
        retry.Bind(Visual.IsVisibleProperty, new Binding("CanRetry"));
        // The Tag carries the row item's Id, giving the single OnRetry handler shared by all rows
        // a per-row value.
        retry.Bind(Control.TagProperty, new Binding("Id"));
        retry.AddHandler(Button.ClickEvent, OnRetry);
        Grid.SetColumn(retry, 6);
        row.Children.Add(retry);

        cell.Child = row;
        return cell;
    }

    // ---------- Envoi en masse ----------

    private Control BuildBulkItem()
    {
        var check = new CheckBox
        {
            Margin = new Thickness(0, 2, 0, 2)
        };
        // TwoWay writes each tick back to Selected, so the bulk send reads the selection from
        // the items and not from the checkboxes.
        check.Bind(CheckBox.IsCheckedProperty, new Binding("Selected") { Mode = BindingMode.TwoWay });
        check.Bind(CheckBox.ContentProperty, new Binding("Label"));
        // CheckBox inherits Button's Click event, which Avalonia raises after the toggle, so
        // Selected already holds the new state when OnBulkToggled runs.
        check.AddHandler(Button.ClickEvent, OnBulkToggled);
        return check;
    }
}
