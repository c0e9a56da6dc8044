/*
 * Exercises the rule parser of AgentLangage. A French sentence of the form « Quand <event>
 * [condition], <action> » becomes either a Regle or an error message. Condition then checks the
 * rule's comparison against numeric context values, and Gabarit fills in the action text. The
 * tests run from one fully accepted sentence, through condition extraction and refusals checked by
 * message prefix, to the length limits.
 */
using CyreNex.Tenant.Domain.B4;
using Xunit;

namespace CyreNex.Core.Tests;

public class AgentLangageTests
{
    [Fact]
    public void Phrase_analysee_en_regle_puis_appliquee()
    {
        // The doubled space and the French amount « 1 500,50 $ » must still normalize to the
        // invariant string "1500.50". The text after the colon is kept as the action text, with
        // its {doc} placeholder intact.
        var a = AgentLangage.Analyser("Quand un écart de rapprochement  dépasse 1 500,50 $ alors créer une tâche : Vérifier la facture {doc}");

        Assert.Null(a.Erreur);
        Assert.Equal(new AgentLangage.Regle("ecart_rapprochement", "montant", ">", "1500.50", "creer_tache", "Vérifier la facture {doc}"), a.Regle);
        Assert.True(AgentLangage.Condition("montant", ">", "1500.50", new Dictionary<string, decimal> { ["montant"] = 1600m }));
        // The comparison is strict: an amount equal to the threshold does not satisfy ">".
        Assert.False(AgentLangage.Condition("montant", ">", "1500.50", new Dictionary<string, decimal> { ["montant"] = 1500.50m }));
        // The {doc} placeholder is filled from the key "DOC", so the lookup ignores case. The
        // third argument is not used when the template has text.
        Assert.Equal("Vérifier la facture F-12", AgentLangage.Gabarit(a.Regle!.ActionTexte, new Dictionary<string, string> { ["DOC"] = "F-12" }, "x"));
        // A blank template falls back to the third argument.
        Assert.Equal("Un écart", AgentLangage.Gabarit(" ", new Dictionary<string, string>(), "Un écart"));
    }

    /// <summary>
    /// Each wording (« dont la gravité est », « inférieur à », « au-dessus de », a comma decimal)
    /// maps to a field, an operator and an invariant value. For severity, « critique » is expected
    /// as "2". A sentence with no condition leaves all three null, and each of these actions yields
    /// creer_tache with no text.
    /// </summary>
    [Theory]
    [InlineData("Quand une non-conformité est créée dont la gravité est critique, m’avertir", "non_conformite_creee", "gravite", "=", "2")]
    [InlineData("Quand un écart est détecté et montant inférieur à 100, avertir", "ecart_rapprochement", "montant", "<", "100")]
    [InlineData("Quand une marchandise est reçue, rappeler", "reception_enregistree", null, null, null)]
    [InlineData("Quand un écart est détecté et montant dépasse 1,5, avertir", "ecart_rapprochement", "montant", ">", "1.5")]
    [InlineData("Quand une inspection échoue avec les défauts au-dessus de 3, avertir", "inspection_echouee", "defauts", ">", "3")]
    public void Condition_lue_dans_la_phrase(string phrase, string evenement, string? champ, string? op, string? valeur)
        => Assert.Equal(new AgentLangage.Regle(evenement, champ, op, valeur, "creer_tache", null), AgentLangage.Analyser(phrase).Regle);

    /// <summary>
    /// Messages are checked with StartsWith because some of them go on, such as the event list
    /// after « Choisissez parmi : ».
    /// </summary>
    [Theory]
    [InlineData("", "Écrivez une règle, par exemple : « Quand un écart de rapprochement dépasse 500, créer une tâche : vérifier la facture ».")]
    [InlineData("Si le stock est bas, avertir", "La règle doit commencer par « Quand ».")]
    [InlineData("Quand le stock est bas créer une tâche", "Séparez la condition de l'action avec « alors » (ou une virgule).")]
    [InlineData("Quand il pleut, avertir", "Événement non reconnu. Choisissez parmi : une inspection échoue ; ")]
    [InlineData("Quand une inspection échoue et quantité dépasse 3, avertir", "Pour « une inspection échoue », le champ possible est : defauts.")]
    [InlineData("Quand le stock est bas et vite, avertir", "Condition non comprise : « vite ». Exemple : « dépasse 500 ».")]
    [InlineData("Quand une non-conformité est créée dont la gravité est grave, avertir", "La gravité doit être mineure, majeure ou critique.")]
    [InlineData("Quand une réception est enregistrée et quantité dépasse beaucoup, avertir", "« beaucoup » n'est pas un nombre.")]
    [InlineData("Quand le stock est bas, appeler Paul", "Action non reconnue. Actions possibles : créer une tâche")]
    public void Phrase_refusee(string phrase, string debutMessage)
    {
        var a = AgentLangage.Analyser(phrase);

        Assert.Null(a.Regle);
        Assert.StartsWith(debutMessage, a.Erreur);
    }

    [Fact]
    public void Limites_de_la_regle_et_de_la_condition()
    {
        // 501 characters are refused, so 500 is the longest accepted rule.
        Assert.Equal("La règle ne peut pas dépasser 500 caractères.", AgentLangage.Analyser(new string('a', 501)).Erreur);
        var ctx = new Dictionary<string, decimal> { ["quantite"] = 4m };
        // A rule without a condition always matches, while a field missing from the context does
        // not.
        Assert.True(AgentLangage.Condition(null, null, null, ctx));
        Assert.False(AgentLangage.Condition("montant", ">", "1", ctx));
        Assert.True(AgentLangage.Condition("quantite", "<", "5", ctx));
        Assert.True(AgentLangage.Condition("quantite", "=", "4", ctx));
        // An over-long template is cut to 300 characters.
        Assert.Equal(300, AgentLangage.Gabarit(new string('x', 400), new Dictionary<string, string>(), "").Length);
    }
}
