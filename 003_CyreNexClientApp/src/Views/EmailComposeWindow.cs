/*
 * Collects a recipient, subject, body and attachment paths, then sends them on Send as one JSON
 * request to the email/send route of the current session. Callers create the window and may call
 * Prefill and AddAttachment before showing it. Each attachment is read from disk and
 * base64-encoded only at send time. On success a toast confirms the recipient and the window
 * closes. On failure the error appears inside the window and Send is enabled again.
 */
using System.Net.Http;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views;

/// <summary>Composition d'un courriel envoyé par le serveur de la session (route email/send), pièces jointes comprises.</summary>
public sealed class EmailComposeWindow : Window
{
    private readonly TextBox _to = new() { Name = "ToBox" };
    private readonly TextBox _subject = new() { Name = "SubjectBox" };
    private readonly TextBox _body = new() { Name = "BodyBox", AcceptsReturn = true, TextWrapping = Avalonia.Media.TextWrapping.Wrap, Height = 180 };
    private readonly TextBlock _attachments = AccesUi.Note("");
    private readonly TextBlock _erreur = AccesUi.Erreur();
    /// <summary>
    /// Attachment paths in the order they were added. Adding the same path twice keeps both
    /// entries, so the file is sent twice.
    /// </summary>
    private readonly List<string> _files = new();

    /// <summary>Le serveur envoie les courriels d'une session ouverte ; sans session, le lanceur retombe sur mailto:.</summary>
    public bool HasAccounts => !string.IsNullOrEmpty(AppState.Current.AccessToken);

    public EmailComposeWindow()
    {
        Title = "Nouveau courriel";
        Width = 620;
        Height = 520;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var envoyer = new Button { Name = "SendBtn", Content = "Envoyer" };
        envoyer.Classes.Add("primary");
        // The button itself is passed so SendAsync can disable it while the request is pending.
        envoyer.Click += async (_, _) => await SendAsync(envoyer);
        var annuler = new Button { Content = "Annuler" };
        annuler.Classes.Add("ghost");
        annuler.Click += (_, _) => Close();
        var corps = new StackPanel
        {
            Spacing = 4, Margin = new Thickness(24),
            Children =
            {
                AccesUi.Etiquette("À"), _to, AccesUi.Etiquette("Objet"), _subject,
                AccesUi.Etiquette("Message"), _body, _attachments, _erreur,
                new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 10, Margin = new Thickness(0, 12, 0, 0), Children = { annuler, envoyer } },
            },
        };
        AccesUi.Preparer(this, corps);
    }

    public void Prefill(string to, string? subject, string? body)
    {
        _to.Text = to;
        _subject.Text = subject ?? "";
        _body.Text = body ?? "";
    }

    public void AddAttachment(string path)
    {
        _files.Add(path);
        // The label shows only file names, not full paths, joined by commas, for example "📎 a.pdf,
        // b.pdf".
        _attachments.Text = "📎 " + string.Join(", ", _files.Select(Path.GetFileName));
    }

    private async Task SendAsync(Button envoyer)
    {
        // A recipient that is empty or whitespace stops the send before any file is read or
        // request made. Subject and body may be empty.
        if (string.IsNullOrWhiteSpace(_to.Text)) { AccesUi.MontrerErreur(_erreur, "Le destinataire est requis."); return; }
        // Disabling blocks a second click during the request. Only the failure path turns it back
        // on, because success closes the window.
        envoyer.IsEnabled = false;
        try
        {
            // Each file is read whole into memory. A missing or unreadable file throws before the
            // request, so nothing is sent and the message appears in the error block.
            var pieces = _files.Select(f => new { fileName = Path.GetFileName(f), contentBase64 = Convert.ToBase64String(File.ReadAllBytes(f)) }).ToList();
            await new TenantApiClient(AppState.Current).SendTenantAsync<JsonElement?>(HttpMethod.Post, "email/send",
                new { to = _to.Text.Trim(), subject = _subject.Text ?? "", body = _body.Text ?? "", attachments = pieces });
            ToastService.Success($"Courriel envoyé à {_to.Text.Trim()}.");
            Close();
        }
        catch (Exception ex) { AccesUi.MontrerErreur(_erreur, ex.Message); envoyer.IsEnabled = true; }
    }
}
