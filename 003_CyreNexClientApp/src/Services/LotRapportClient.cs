using System.Text.Json;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Compte rendu d'état d'un lot, lu à la main depuis le JSON renvoyé par le serveur :
/// morceaux traités, échoués et non tentés, et nombre de transactions comptabilisées.
/// </summary>
public sealed record LotRapportClient(
    int Total,
    int Traites,
    int Echoues,
    int NonTentes,
    int Comptabilisees,
    string? Message)
{
    public const string MessageReessayez =
        "Le serveur était occupé : réessayez dans un instant. Rien n'a été enregistré pour ce geste.";

    public static LotRapportClient? Lire(JsonElement e)
    {
        // Anything but a JSON object gives null rather than an all-zero report.
        if (e.ValueKind != JsonValueKind.Object) return null;
        // A key that is absent, not a number, or outside the Int32 range reads as 0, so a partial
        // reply still yields a report.
        int Entier(string k) =>
            e.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : 0;
        // Failed pieces are counted from the length of the "morceauxEchoues" array, not read as a
        // number; a missing or non-array value gives 0.
        var echoues = e.TryGetProperty("morceauxEchoues", out var me) && me.ValueKind == JsonValueKind.Array
            ? me.GetArrayLength() : 0;
        // The message stays null unless it is a JSON string.
        string? message = e.TryGetProperty("message", out var m) && m.ValueKind == JsonValueKind.String ? m.GetString() : null;
        return new LotRapportClient(
            Total: Entier("morceauxTotal"),
            Traites: Entier("morceauxTraites"),
            Echoues: echoues,
            NonTentes: Entier("morceauxNonTentes"),
            Comptabilisees: Entier("transactionsComptabilisees"),
            Message: message);
    }

    /// <summary>Résumé lisible du lot.</summary>
    public string Resume() =>
        $"{Traites} morceau(x) traité(s), {Echoues} échoué(s), {NonTentes} non tenté(s) sur {Total} ; " +
        $"{Comptabilisees} transaction(s) comptabilisée(s). Relancer est sans danger : ce qui est déjà comptabilisé est ignoré.";
}
