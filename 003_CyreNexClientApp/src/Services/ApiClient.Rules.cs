using System.Net.Http.Json;
using System.Runtime;
using System.Text.Json;

namespace CyreNex.Client.App.Services;

/// <summary>Résultat d'une application des règles de classement.</summary>
public sealed record RulesApplyOutcome(
    int Processed,
    int Matched,
    int Posted,
    int Ignored,
    bool Essai,
    int Morceaux,
    int MorceauxTraites,
    List<RulesPreviewLine> Apercu)
{
    /// <summary>
    /// Une phrase de résumé pour l'utilisateur.
    /// En essai à blanc, « comptabilisée(s) » devient « seraient comptabilisée(s) ». Si le lot a été découpé,
    /// on l'indique.
    /// </summary>
    public string Resume()
    {
        // In a dry run only the verb changes to the conditional. The counts are shown as given.
        var verbe = Essai ? "seraient comptabilisée(s)" : "comptabilisée(s)";
        var texte = $"{Processed} transaction(s) examinée(s), {Matched} correspondent à une règle, {Posted} {verbe}, {Ignored} ignorée(s)";
        // A batch in a single chunk gets no chunk note. Otherwise the processed count may fall
        // short of the total, e.g. "3 morceau(x) sur 4".
        if (Morceaux > 1)
        {
            texte += $" ; lot traité en {MorceauxTraites} morceau(x) sur {Morceaux}";
        }
        return texte + ".";
    }
}
