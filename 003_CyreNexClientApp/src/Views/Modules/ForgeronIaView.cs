/*
 * Builds two conversation-list pieces in code for this view: a row template and a modal text
 * prompt. The row's texts bind to the Title and Subtitle of its data context, and its ✏ and 🗑
 * buttons are wired to the view's rename and delete handlers. The prompt wraps a TextBox in a
 * small window and shows it as a dialog over the hosting window when there is one. It returns the
 * typed text, or null when the user does not confirm.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Threading;

namespace CyreNex.Client.App.Views.Modules;

public partial class ForgeronIaView : UserControl
{
    /// <summary>Ligne du sélecteur de conversations : titre, détail, ✏ (renommer) et 🗑 (supprimer).</summary>
    private Control BuildConvRow()
    {
        // These bindings resolve against the row's DataContext, so every item shown with this row
        // needs Title and Subtitle members; one line with an ellipsis keeps long titles from
        // wrapping.
        var titleText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.Medium,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxLines = 1,
            [!TextBlock.TextProperty] = new Binding("Title"),
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("FT.TextPrimaryBrush"),
        };
        var detailText = new TextBlock
        {
            FontSize = 10.5,
            [!TextBlock.TextProperty] = new Binding("Subtitle"),
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("FT.TextMutedBrush"),
        };
        var texts = new StackPanel
        {
            Spacing = 1,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { titleText, detailText },
        };
        // Column 0 is the star column, so the texts take the remaining width while both buttons
        // keep their natural size at the right edge.
        Grid.SetColumn(texts, 0);

        var rename = new Button
        {
            Content = "✏",
            FontSize = 13,
            Padding = new Thickness(7, 3, 7, 3),
            VerticalAlignment = VerticalAlignment.Center,
        };
        rename.Classes.Add("navitem");
        Grid.SetColumn(rename, 1);
        // Every row built here attaches this same handler method.
        rename.Click += OnRenameConversation;
        ToolTip.SetTip(rename, "Renommer cette conversation");

        var delete = new Button
        {
            Content = "🗑",
            FontSize = 13,
            Padding = new Thickness(7, 3, 7, 3),
            VerticalAlignment = VerticalAlignment.Center,
        };
        delete.Classes.Add("navitem");
        Grid.SetColumn(delete, 2);
        delete.Click += OnDeleteConversation;
        ToolTip.SetTip(delete, "Supprimer cette conversation");

        // The "*,Auto,Auto" columns match the indices 0, 1 and 2 set on the children above.
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            Children = { texts, rename, delete },
        };
    }

    /// <summary>Fenêtre de saisie du nom d'une conversation ; rend null si l'on annule.</summary>
    private async Task<string?> PromptText(string title, string message, string initial)
    {
        // If the top level is not a Window, or there is none, the cast yields null and the
        // non-modal branch below is taken.
        var owner = TopLevel.GetTopLevel(this) as Window;
        var box = new TextBox
        {
            Text = initial,
            PlaceholderText = "Nom de la conversation",
            FontSize = 14,
            Margin = new Thickness(0, 10, 0, 14),
        };
        // IsDefault lets Enter trigger this button, and IsCancel lets Escape trigger Annuler.
        var ok = new Button { Content = "Renommer", IsDefault = true };
        ok.Classes.Add("ft-primary");
        var cancel = new Button { Content = "Annuler", IsCancel = true, Margin = new Thickness(8, 0, 0, 0) };
        cancel.Classes.Add("ghost");
        var dlg = new Window
        {
            Title = title,
            Width = 440,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CanResize = false,
            Content = new Border
            {
                Padding = new Thickness(22),
                Child = new StackPanel
                {
                    Children =
                    {
                        new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Foreground = BodyBrush, FontSize = 13 },
                        box,
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            Children = { ok, cancel },
                        },
                    },
                },
            },
        };
        // The result stays null unless Renommer is clicked, so closing from the title bar counts
        // as cancelling.
        string? result = null;
        // Empty text is returned as an empty string, not as null.
        ok.Click += (_, _) => { result = box.Text; dlg.Close(); };
        cancel.Click += (_, _) => dlg.Close();
        // Posted at Loaded priority so focus and selection apply once the dialog is shown;
        // selecting everything lets typing replace the initial name.
        Dispatcher.UIThread.Post(() => { box.Focus(); box.SelectAll(); }, DispatcherPriority.Loaded);
        // Show does not wait for the window to close, so without an owner the method returns null
        // at once.
        if (owner is not null) await dlg.ShowDialog(owner);
        else dlg.Show();
        return result;
    }
}
