using Avalonia.Controls;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>La devise d'un document dans une liste CAD / USD / EUR : la montrer, la relire (CAD par défaut).</summary>
internal static class CurrencyChoice
{
    public static void Show(ComboBox box, string? devise) =>
        box.SelectedItem = box.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Content == devise) ?? box.Items.OfType<ComboBoxItem>().FirstOrDefault();

    public static string Read(ComboBox box) => (box.SelectedItem as ComboBoxItem)?.Content as string ?? "CAD";
}
