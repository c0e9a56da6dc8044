/*
 * Builds a small modal form in code that chooses one of eleven networks, takes an account name and
 * an access token, and sends them to ApiService to save the account. The Connecter handler checks
 * the name, disables the button during the call, and re-enables it only when the call fails,
 * showing the exception message in red. The window closes with a status string on success or null
 * on cancel. ShowConnect turns that result into the status line text, with a fallback message when
 * the dialog was cancelled.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Api;

namespace CyreNex.Client.App.Views;

/// <summary>Connexion d'un compte de réseau social : le réseau, le nom affiché et le jeton d'accès (jamais réaffiché).</summary>
public sealed class SocialConnectWindow : Window
{
    /// <summary>
    /// Each pair holds the key sent to the server and the label shown in the list. The key travels
    /// in each ComboBoxItem's Tag, so adding a network only needs a new pair here.
    /// </summary>
    private static readonly (string Cle, string Libelle)[] Reseaux =
    {
        ("bluesky", "Bluesky"), ("mastodon", "Mastodon"), ("facebook", "Facebook (Page)"), ("instagram", "Instagram"),
        ("linkedin", "LinkedIn"), ("threads", "Threads"), ("x", "X (Twitter)"), ("tiktok", "TikTok"),
        ("youtube", "YouTube"), ("pinterest", "Pinterest"), ("reddit", "Reddit"),
    };

    private readonly ComboBox _reseau = new() { Name = "ReseauCombo", HorizontalAlignment = HorizontalAlignment.Stretch };
    private readonly TextBox _nom = new() { Name = "NomBox", PlaceholderText = "Ex. : @monentreprise" };
    /// <summary>
    /// PasswordChar masks the token as it is typed; nothing in this window ever writes a saved
    /// value into it.
    /// </summary>
    private readonly TextBox _jeton = new() { Name = "JetonBox", PlaceholderText = "Jeton d'accès ou mot de passe d'application", PasswordChar = '•' };
    private readonly TextBlock _erreur = new() { Foreground = Brushes.Firebrick, TextWrapping = TextWrapping.Wrap };

    public SocialConnectWindow()
    {
        Title = "Connecter un compte";
        Width = 460;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        foreach (var (cle, libelle) in Reseaux) _reseau.Items.Add(new ComboBoxItem { Content = libelle, Tag = cle });
        // Selecting the first entry up front means SelectedItem is set when the handler casts it
        // and reads its Tag.
        _reseau.SelectedIndex = 0;
        var connecter = new Button { Name = "Connecter", Content = "Connecter", Classes = { "primary" } };
        connecter.Click += async (_, _) =>
        {
            var nom = _nom.Text?.Trim() ?? "";
            // The name is trimmed first, so a name made only of spaces counts as empty and the
            // save is not attempted.
            if (nom.Length == 0) { _erreur.Text = "Indiquez le nom du compte."; return; }
            // Disabling the button stops a second click from sending the same account again while
            // the call is pending.
            connecter.IsEnabled = false;
            try
            {
                // An empty token box is sent as an empty string rather than null.
                await ApiService.SaveSocialMediaManagerAccountAsync(nom, (string)((ComboBoxItem)_reseau.SelectedItem!).Tag!, _jeton.Text ?? "");
                Close($"Compte connecté : {nom}. Actualisez pour le voir dans les cibles.");
            }
            catch (Exception ex) { _erreur.Text = "Refusé : " + ex.Message; connecter.IsEnabled = true; }
        };
        var annuler = new Button { Content = "Annuler", Classes = { "ghost" } };
        annuler.Click += (_, _) => Close(null);
        Content = new StackPanel
        {
            Margin = new Thickness(20), Spacing = 10,
            Children =
            {
                new TextBlock { Text = "RÉSEAU", Classes = { "label" } }, _reseau,
                new TextBlock { Text = "NOM DU COMPTE", Classes = { "label" } }, _nom,
                new TextBlock { Text = "JETON", Classes = { "label" } }, _jeton,
                _erreur,
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { annuler, connecter } },
            },
        };
    }

    /// <summary>Ouvre la fenêtre (modale, attendue sur place) ; rend le texte de la ligne d'état.</summary>
    public static string ShowConnect(Control owner)
    {
        // If the control is not hosted in a Window, no dialog opens and this message becomes the
        // status text.
        if (TopLevel.GetTopLevel(owner) is not Window fenetre) return "Fenêtre principale introuvable.";
        return ConfirmDialog.Attendre(new SocialConnectWindow().ShowDialog<string?>(fenetre)) ?? "Connexion annulée.";
    }
}
