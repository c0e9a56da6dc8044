using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Pièces des formulaires de modules construits en code : champ libellé, colonnes, boîtes modales,
/// lecture des montants saisis (virgule ou point) et message d'erreur lisible.</summary>
internal static class ModuleFormParts
{
    /// <summary>Nombre de boîtes ouvertes depuis la dernière remise à zéro (voir NoteFirstDialog).</summary>
    public static int ChangementModale { get; set; }

    public static StackPanel Field(string label, Control input)
    {
        var p = new StackPanel { Spacing = 4 };
        p.Children.Add(new TextBlock { Text = label, Classes = { "label" }, TextWrapping = TextWrapping.Wrap });
        p.Children.Add(input);
        return p;
    }

    public static Grid Columns(params Control[] cols)
    {
        var g = new Grid { ColumnSpacing = 12 };
        for (int i = 0; i < cols.Length; i++)
        {
            g.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            Grid.SetColumn(cols[i], i);
            g.Children.Add(cols[i]);
        }
        return g;
    }

    /// <summary>Montant saisi à la québécoise ou non : « 52 000,50 », « 25.5 ». Vide ou illisible → faux.</summary>
    public static bool TryParseDecimal(string? text, out decimal value) => LectureUi.Saisie(text ?? "", out value);

    /// <summary>Montant affiché à la québécoise : « 1 234,50 $ ».</summary>
    public static string Money(decimal value) => PaiementsFmt.Argent(value);

    /// <summary>Nombre remis dans une saisie, avec la virgule décimale (ex. « 0.####» donne « 2,5 »).</summary>
    public static string FormatDecimal(decimal value, string format) => value.ToString(format, PaiementsFmt.Fr);

    /// <summary>Message d'erreur montrable : délai dépassé, serveur injoignable, sinon le message lui-même.</summary>
    public static string Friendly(Exception ex) => ex switch
    {
        TaskCanceledException => "Le serveur n'a pas répondu à temps. Réessaie dans un instant.",
        HttpRequestException { StatusCode: null } => "Serveur injoignable : vérifie la connexion, puis réessaie.",
        _ => ex.Message
    };

    public static DateTimeOffset? ToOffset(DateTime? d) => d is { } v ? new DateTimeOffset(v.Date) : null;

    public static DateTime? PickedDate(DatePicker p) => p.SelectedDate?.Date;

    /// <summary>Le sélecteur de date suivi d'un bouton qui l'efface.</summary>
    public static Control DateWithClear(DatePicker p)
    {
        var clear = new Button { Content = "✕", Classes = { "ghost" } };
        clear.Click += (_, _) => p.SelectedDate = null;
        return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { p, clear } };
    }

    public static KeyValuePair<string, PayFrequency>[] FrequencyChoices() =>
        Enum.GetValues<PayFrequency>().Select(f => new KeyValuePair<string, PayFrequency>(ModuleCommun.FrequenceFr(f.ToString()), f)).ToArray();

    public static Window RootDialog(string title) => new()
    {
        Title = title, Width = 600, SizeToContent = SizeToContent.Height, MaxHeight = 860,
        WindowStartupLocation = WindowStartupLocation.CenterOwner, ShowInTaskbar = false
    };

    public static TextBlock ModalInfo(string text) =>
        new() { Text = text, TextWrapping = TextWrapping.Wrap, FontSize = 12, Foreground = ModuleCommun.Gris };

    /// <summary>Met le titre et l'explication dans la boîte ; les champs s'ajoutent ensuite à la pile rendue.</summary>
    public static StackPanel ModalHost(Window dlg, string heading, Control info)
    {
        var stack = new StackPanel { Margin = new Thickness(24, 18), Spacing = 8 };
        stack.Children.Add(ModuleViewHelper.H2(heading));
        stack.Children.Add(info);
        dlg.Content = new ScrollViewer { Content = stack };
        return stack;
    }

    public static TextBox LabeledTextBox(StackPanel host, string label, string? placeholder = null)
    {
        var box = new TextBox { PlaceholderText = placeholder };
        host.Children.Add(Field(label, box));
        return box;
    }

    public static DatePicker LabeledDatePicker(StackPanel host, string label)
    {
        var picker = new DatePicker();
        host.Children.Add(Field(label, picker));
        return picker;
    }

    /// <summary>Liste déroulante : chaque choix porte sa valeur dans Tag ; celui égal à <paramref name="selected"/> est choisi.</summary>
    public static ComboBox LabeledCombo<T>(StackPanel host, string label, T selected, params KeyValuePair<string, T>[] choices)
    {
        var combo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var c in choices) combo.Items.Add(new ComboBoxItem { Content = c.Key, Tag = c.Value });
        combo.SelectedIndex = Array.FindIndex(choices, c => EqualityComparer<T>.Default.Equals(c.Value, selected));
        host.Children.Add(Field(label, combo));
        return combo;
    }

    public static Button CancelButton() => new() { Content = "Annuler", Classes = { "ghost" } };

    public static Button OkButton(string text) => new() { Content = text, Classes = { "ft-primary" } };

    /// <summary>Compte la boîte à son ouverture et part d'une zone de message vide.</summary>
    public static void NoteFirstDialog(Window dlg, TextBlock note) =>
        dlg.Opened += (_, _) => { ChangementModale++; note.Text = ""; };
}
