using System.Diagnostics;

namespace CyreNex.Client.App.Views;

/// <summary>Lance l'appel dans l'application de téléphonie du poste (lien tel:).</summary>
public static class TextNowLauncher
{
    public static void LaunchCall(string phone)
    {
        var numero = new string(phone.Where(ch => char.IsDigit(ch) || ch == '+').ToArray());
        try { Process.Start(new ProcessStartInfo($"tel:{numero}") { UseShellExecute = true }); }
        catch { /* aucune application de téléphonie — silencieux, comme mailto: */ }
    }
}
