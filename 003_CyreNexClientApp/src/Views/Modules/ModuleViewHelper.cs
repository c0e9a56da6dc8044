using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Éléments communs des vues de modules construites en code : titres, aides, cartes.</summary>
internal static class ModuleViewHelper
{
    public static TextBlock H2(string text) =>
        new() { Text = text, FontSize = 16, FontWeight = FontWeight.SemiBold, Margin = new Thickness(0, 8, 0, 2), TextWrapping = TextWrapping.Wrap };

    public static TextBlock Hint(string text) =>
        new() { Text = text, FontSize = 12, Foreground = ModuleCommun.Gris, TextWrapping = TextWrapping.Wrap };

    public static Border BuildCard(Control child, double padding) => new()
    {
        Background = Brushes.White, BorderBrush = Brush.Parse("#DDE3EA"), BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(8), Padding = new Thickness(padding), Child = child
    };

    /// <summary>Liste sans surlignage de la ligne choisie (les cartes portent leurs propres couleurs).</summary>
    public static Style LightListSelectionStyle => new(x => x.OfType<ListBoxItem>().Class(":selected"))
    {
        Setters = { new Setter(ListBoxItem.BackgroundProperty, Brushes.Transparent) }
    };

    /// <summary>La fenêtre qui contient le contrôle, propriétaire des boîtes qu'il ouvre.</summary>
    public static Window TopLevel(this Control c) =>
        Avalonia.Controls.TopLevel.GetTopLevel(c) as Window
        ?? throw new InvalidOperationException("Cet écran n'est pas affiché dans une fenêtre.");
}
