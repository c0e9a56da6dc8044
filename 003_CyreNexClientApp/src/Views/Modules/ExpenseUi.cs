using System.Linq;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Helpers for the expense screen (comptabilisation / joindre le reçu).
/// </summary>
public static class ExpenseUi
{
    /// <summary>
    /// True when the current user is the owner or holds the Admin or Owner role.
    /// </summary>
    public static bool EstAdmin() =>
        AppState.Current.IsOwner
        || (AppState.Current.User?.Roles?.Any(r =>
                r.Equals("Admin", System.StringComparison.OrdinalIgnoreCase)
                || r.Equals("Owner", System.StringComparison.OrdinalIgnoreCase)) ?? false);

    /// <summary>
    /// The "saved, NOT accounted" message shown when an expense could not be
    /// posted. Reuses the server message when present.
    /// </summary>
    public static string TexteNonComptabilisee(string? messageServeur)
    {
        // A null server message is treated like an empty one, and surrounding whitespace is
        // trimmed, so a blank or whitespace-only message falls back to the generic text.
        var msg = (messageServeur ?? "").Trim();
        if (msg.Length == 0)
            return "Dépense enregistrée, mais PAS comptabilisée.";

        // A server message that already starts with the saved-expense wording is used as-is rather
        // than prefixed, so the phrase never appears twice. The check ignores case.
        var prefixe = msg.StartsWith("Dépense enregistrée", System.StringComparison.OrdinalIgnoreCase)
            ? msg
            : "Dépense enregistrée, mais PAS comptabilisée : " + msg;

        // When the message asks to attach the receipt, tell the user how to do it.
        if (!msg.Contains("joignez", System.StringComparison.OrdinalIgnoreCase))
            return prefixe;

        // The hint is only appended when the server message mentions attaching the receipt.
        return prefixe + " Ouvrez la dépense (✎) pour joindre le reçu.";
    }
}
