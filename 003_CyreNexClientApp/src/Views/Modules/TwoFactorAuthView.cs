/*
 * Sets up two-factor login for the signed-in account in two server calls. The constructor builds
 * the panel and starts the setup request without awaiting it, and the answer fills the secret key
 * and QR-text fields. The Verify button then posts the typed code. Each call catches its own
 * exceptions and turns them into status text through AccesReserve.Texte, so neither task faults
 * unobserved.
 */
using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Double authentification (TOTP, RFC 6238) du compte connecté : le serveur génère le secret, l'écran montre la clé
/// et le texte du code QR à scanner, puis vérifie un code à 6 chiffres de l'application.
/// </summary>
public sealed class TwoFactorAuthView : UserControl
{
    private readonly TenantApiClient _api = new(AppState.Current);
    private readonly SelectableTextBlock _secret = new() { Name = "SecretDeuxFacteurs", FontFamily = new FontFamily("Consolas, monospace"), FontSize = 18, FontWeight = FontWeight.Bold };
    private readonly SelectableTextBlock _qr = new() { Name = "TexteQr", FontFamily = new FontFamily("Consolas, monospace"), FontSize = 12, TextWrapping = TextWrapping.Wrap };
    private readonly TextBox _code = ModuleUi.Champ("Code à 6 chiffres", 160);
    private readonly TextBlock _statut = new() { Name = "StatutDeuxFacteurs", TextWrapping = TextWrapping.Wrap, FontWeight = FontWeight.SemiBold };

    /// <summary>Vrai une fois qu'un code a été vérifié par le serveur.</summary>
    public bool Activee { get; private set; }

    public TwoFactorAuthView()
    {
        var panel = new StackPanel { Spacing = 8, Margin = new Avalonia.Thickness(0, 8) };
        panel.Children.Add(ModuleUi.Titre("Authentification à deux facteurs"));
        panel.Children.Add(ModuleUi.Note("1. Dans Google Authenticator, Authy ou Microsoft Authenticator, ajoutez un compte avec ce code QR, ou entrez la clé à la main."));
        panel.Children.Add(AccesUi.Etiquette("Clé secrète"));
        panel.Children.Add(_secret);
        panel.Children.Add(AccesUi.Etiquette("Texte du code QR"));
        panel.Children.Add(_qr);
        panel.Children.Add(ModuleUi.Note("2. Entrez le code à 6 chiffres que l'application affiche."));
        panel.Children.Add(ModuleUi.Ligne(_code, ModuleUi.Bouton("Vérifier", async (_, _) => await VerifierAsync(), true)));
        panel.Children.Add(_statut);
        Content = panel;
        // The task is discarded, so the panel shows at once and the secret and QR text appear when
        // the request returns; each new instance of the view posts setup again.
        _ = PreparerAsync();
    }

    private async Task PreparerAsync()
    {
        try
        {
            // GetProperty throws when the reply lacks "secret" or "otpauthUri", and the catch
            // below then shows the error instead of the key.
            var r = await _api.SendTenantAsync<JsonElement>(HttpMethod.Post, "me/2fa/setup", new { });
            _secret.Text = r.GetProperty("secret").GetString();
            _qr.Text = r.GetProperty("otpauthUri").GetString();
        }
        catch (Exception ex) { _statut.Text = AccesReserve.Texte(ex); }
    }

    private async Task VerifierAsync()
    {
        try
        {
            // A null box is sent as an empty string. The reply is ignored: success means only that
            // the call did not throw.
            await _api.SendTenantAsync<JsonElement?>(HttpMethod.Post, "me/2fa/verify", new { code = (_code.Text ?? "").Trim() });
            Activee = true;
            _statut.Foreground = AccesUi.Br("#1E8E5A");
            _statut.Text = "✔ Double authentification activée : le code sera demandé à chaque connexion.";
        }
        catch (Exception ex)
        {
            // A failed try never clears Activee, so a view that already verified a code stays
            // marked active.
            _statut.Foreground = AccesUi.Br("#E74C3C");
            _statut.Text = AccesReserve.Texte(ex);
        }
    }
}
