using Avalonia.Controls;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Point d'entrée unique pour ouvrir la fenêtre de composition. Tant que la config
/// SMTP n'est pas faite, on retombe sur mailto: comme v1 pour ne pas bloquer les
/// équipes pendant la phase de setup.
/// </summary>
public static class EmailComposeLauncher
{
    /// <summary>
    /// Returns true only when the attachment was added to the in-app window; the mailto fallback
    /// never carries it.
    /// </summary>
    public static bool Open(Window? owner, string to, string? subject = null, string? body = null, string? attachmentPath = null)
    {
        var win = new EmailComposeWindow();
        if (!win.HasAccounts)
        {
            // Fallback mailto → ouvre le client par défaut de l'utilisateur.
            var mailto = $"mailto:{to}";
            // Both fields are escaped and sent together, an empty one as an empty value.
            if (!string.IsNullOrEmpty(subject) || !string.IsNullOrEmpty(body))
                mailto += $"?subject={System.Uri.EscapeDataString(subject ?? "")}&body={System.Uri.EscapeDataString(body ?? "")}";
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(mailto)
                {
                    UseShellExecute = true
                });
            }
            catch { /* aucun client mail disponible — silencieux */ }
            return false;
        }
        win.Prefill(to, subject, body);
        bool attached = false;
        // A path to a missing file is skipped without notice.
        if (!string.IsNullOrEmpty(attachmentPath) && System.IO.File.Exists(attachmentPath))
        {
            win.AddAttachment(attachmentPath);
            attached = true;
        }
        if (owner != null) win.Show(owner); else win.Show();
        return attached;
    }
}
