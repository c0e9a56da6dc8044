/*
 * Builds an editing form for one EmailBranding record. The Sections table sets the layout, and
 * Editeur turns each entry into a control bound by property name to the view's DataContext.
 * OnLoaded fetches the record and makes it both _charte and DataContext, so every control reads
 * and writes that one instance. OnSave stamps the signed-in user's email on that instance, sends
 * it whole, and rebinds to the copy the server returns. Failures in either call are written to the
 * status line instead of leaving the async handlers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Charte courriel (EmailBranding) : cadre des envois, signature, liens et pied de page, réponse automatique.
/// Chaque champ est lié à la charte lue du serveur ; « Enregistrer » la renvoie entière.
/// </summary>
public sealed class EmailBrandingView : UserControl
{
    /// <summary>
    /// Built from the shared AppState.Current, the same state OnSave reads the user's email from.
    /// </summary>
    private readonly TenantApiClient _api = new(AppState.Current);
    /// <summary>
    /// One status line for both loading and saving; it sits beside the save button, so each call
    /// overwrites the previous message.
    /// </summary>
    private readonly TextBlock _etat = new() { Name = "StatusText", TextWrapping = Avalonia.Media.TextWrapping.Wrap };
    /// <summary>
    /// Starts as an empty record and is replaced by the server's copy after each successful load or
    /// save.
    /// </summary>
    private EmailBranding _charte = new();

    /// <summary>
    /// Each entry pairs a visible label with a property name taken through nameof, so renaming a
    /// property breaks the build instead of silently breaking a binding. Order here is display
    /// order: thirty fields in four sections.
    /// </summary>
    private static readonly (string Section, (string Libelle, string Propriete)[] Champs)[] Sections =
    {
        ("CADRE DES COURRIELS", new[]
        {
            ("Habiller les courriels du cadre", nameof(EmailBranding.WrapperEnabled)), ("Nom de l'entreprise", nameof(EmailBranding.CompanyName)),
            ("Logo (URL)", nameof(EmailBranding.LogoUrl)), ("Couleur principale (#RRGGBB)", nameof(EmailBranding.PrimaryColorHex)),
            ("Couleur d'accent", nameof(EmailBranding.AccentColorHex)), ("Couleur du texte", nameof(EmailBranding.TextColorHex)),
            ("Couleur de fond", nameof(EmailBranding.BackgroundColorHex)),
        }),
        ("SIGNATURE", new[]
        {
            ("Signataire", nameof(EmailBranding.SignerName)), ("Titre", nameof(EmailBranding.SignerTitle)),
            ("Téléphone", nameof(EmailBranding.SignerPhone)), ("Courriel", nameof(EmailBranding.SignerEmail)),
            ("Photo (URL)", nameof(EmailBranding.SignerPhotoUrl)), ("Slogan", nameof(EmailBranding.Tagline)),
        }),
        ("LIENS ET PIED DE PAGE", new[]
        {
            ("Site web", nameof(EmailBranding.WebsiteUrl)), ("Courriel de soutien", nameof(EmailBranding.SupportEmail)),
            ("Adresse postale", nameof(EmailBranding.PostalAddress)), ("Facebook", nameof(EmailBranding.FacebookUrl)),
            ("LinkedIn", nameof(EmailBranding.LinkedInUrl)), ("Instagram", nameof(EmailBranding.InstagramUrl)),
            ("YouTube", nameof(EmailBranding.YouTubeUrl)), ("X (Twitter)", nameof(EmailBranding.TwitterUrl)),
            ("TikTok", nameof(EmailBranding.TikTokUrl)), ("Threads", nameof(EmailBranding.ThreadsUrl)),
            ("Mention légale", nameof(EmailBranding.LegalFooter)), ("Lien de désabonnement", nameof(EmailBranding.UnsubscribeUrl)),
        }),
        ("RÉPONSE AUTOMATIQUE", new[]
        {
            ("Répondre automatiquement", nameof(EmailBranding.AutoReplyEnabled)),
            ("Seulement hors des heures d'ouverture", nameof(EmailBranding.AutoReplyOnlyOutsideBusinessHours)),
            ("Préfixe du sujet", nameof(EmailBranding.AutoReplySubjectPrefix)), ("Message (HTML)", nameof(EmailBranding.AutoReplyBodyHtml)),
            ("Jours minimum entre deux réponses au même contact", nameof(EmailBranding.AutoReplyThrottleDays)),
        }),
    };

    /// <summary>
    /// The constructor only lays out the controls. Their bindings have no source until OnLoaded
    /// assigns DataContext.
    /// </summary>
    public EmailBrandingView()
    {
        var champs = new StackPanel { Spacing = 8, MaxWidth = 760 };
        // Each section gets a heading followed by one editor per field.
        foreach (var (section, liste) in Sections)
        {
            champs.Children.Add(new TextBlock { Text = section, Classes = { "h2" }, Margin = new Thickness(0, 14, 0, 2) });
            foreach (var (libelle, propriete) in liste) champs.Children.Add(Editeur(libelle, propriete));
        }
        var enregistrer = new Button { Content = "Enregistrer la charte", Classes = { "primary" } };
        enregistrer.Click += OnSave;
        champs.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, Margin = new Thickness(0, 12, 0, 0), Children = { enregistrer, _etat } });
        // The form is wrapped in a ScrollViewer because thirty stacked fields in a 760-wide column
        // run past most window heights.
        Content = new ScrollViewer { Content = new Border { Padding = new Thickness(32, 24), Child = champs } };
    }

    /// <summary>Case à cocher, nombre ou texte selon le type de la propriété, lié dans les deux sens.</summary>
    private static Control Editeur(string libelle, string propriete)
    {
        // Reflection on the property's type picks the kind of editor. Because of the
        // null-forgiving operator, a name missing from EmailBranding throws here, while the view
        // is being constructed.
        var type = typeof(EmailBranding).GetProperty(propriete)!.PropertyType;
        // A path binding against the inherited DataContext. TwoWay means edits land directly on
        // _charte, so no copy step is needed before saving.
        var lien = new Binding(propriete) { Mode = BindingMode.TwoWay };
        if (type == typeof(bool))
        {
            // A checkbox shows its own label, so it is returned on its own, without the label
            // stack.
            var c = new CheckBox { Content = libelle, Name = propriete };
            c.Bind(CheckBox.IsCheckedProperty, lien);
            return c;
        }
        Control saisie;
        if (type == typeof(int))
        {
            // Integer properties are limited to whole numbers from 0 to 365.
            saisie = new NumericUpDown { Name = propriete, Minimum = 0, Maximum = 365, FormatString = "0" };
            saisie.Bind(NumericUpDown.ValueProperty, lien);
        }
        else
        {
            // Every other type gets a text box. Only the HTML body accepts Enter, to allow
            // multi-line input.
            saisie = new TextBox { Name = propriete, AcceptsReturn = propriete == nameof(EmailBranding.AutoReplyBodyHtml) };
            saisie.Bind(TextBox.TextProperty, lien);
        }
        return new StackPanel { Spacing = 2, Children = { new TextBlock { Text = libelle, Classes = { "label" } }, saisie } };
    }

    protected override async void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // Assigning DataContext after the await fills every bound editor at once. On failure the
        // error is shown and the form stays unbound.
        try { DataContext = _charte = await _api.GetEmailBrandingAsync(); }
        catch (Exception ex) { _etat.Text = "Erreur : " + ex.Message; }
    }

    private async void OnSave(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Set just before sending; null when no user is signed in.
            _charte.UpdatedByEmail = AppState.Current.User?.Email;
            // The response replaces the local record, so the form then shows what the server
            // returned rather than what was typed.
            DataContext = _charte = await _api.SaveEmailBrandingAsync(_charte);
            _etat.Text = "Charte enregistrée.";
        }
        catch (Exception ex) { _etat.Text = "Refusé : " + ex.Message; }
    }
}
