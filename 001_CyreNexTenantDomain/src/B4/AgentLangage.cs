using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CyreNex.Tenant.Domain.B4;

/// <summary>
/// Le langage des agents — une petite grammaire en français pour dire les règles en
/// phrases.
///
/// <para>
/// <b>Pas un LLM qui invente des workflows</b> (vision §O, §16.9 — contrôle d'abord).
/// On ne paye pas une IA pour qu'elle choisisse une action dont un humain aurait à
/// valider le résultat : pour dire « quand un écart de rapprochement dépasse 500, on
/// prévient », une grammaire de quatre verbes suffit, et ce qu'elle produit se SAIT.
/// Quand ce n'est pas assez — « regarde les prix des fournisseurs et signale les
/// anomalies » — c'est le chantier xxi (le RAG) : on répond par une réponse qu'on
/// vérifie, pas par un verbe qu'on exécute.
/// </para>
///
/// <para>
/// <b>Un vocabulaire FERMÉ — voilà pourquoi il est forme grammaticale.</b> Les événements
/// et les actions sont deux listes connues ; <c>evenement → <i>quand</i> champ opérateur
/// valeur — action</c>. Rien d'ouvert : pas de champ libre, pas de commande qui sortirait
/// de ces listes. Et l'action ne fait RIEN toute seule — elle appelle les services des
/// modules (Notifications, Achats), qui connaissent leurs droits, l'unité d'œuvre et les
/// garde-fous. Le langage ne contourne aucune porte.
/// </para>
/// </summary>
public static class AgentLangage
{
    // ============================================================ le vocabulaire FERMÉ
    /// <summary>Un événement que l'orchestrateur sait surveiller.</summary>
    public sealed record Evenement(string Cle, string[] Phrases, string[] Champs, string Libelle);

    public static readonly IReadOnlyList<Evenement> Evenements = new[]
    {
        // champ = ce que l'événement peut charrier (sert à la condition optionnelle)
        new Evenement("inspection_echouee",     new[] { "une inspection echoue", "une inspection est refusee", "une inspection echoue" },   new[] { "defauts" },            "Une inspection échoue"),
        new Evenement("non_conformite_creee",   new[] { "une non-conformite est creee", "une non conformite est creee", "une non-conformite est ouverte" }, new[] { "gravite" }, "Une non-conformité est créée"),
        new Evenement("reception_enregistree",  new[] { "une reception est enregistree", "une marchandise est recue", "une reception est faite" },   new[] { "quantite" },        "Une réception est enregistrée"),
        new Evenement("ecart_rapprochement",    new[] { "un ecart de rapprochement est detecte", "un ecart de rapprochement", "un ecart est detecte", "une facture fournisseur est en ecart" }, new[] { "montant" }, "Un écart de rapprochement est détecté"),
        new Evenement("demande_achat_approuvee",new[] { "une demande d'achat est approuvee", "une demande d achat est approuvee" },            new[] { "montant" },            "Une demande d'achat est approuvée"),
        new Evenement("stock_bas",              new[] { "le stock est bas", "un produit est sous son seuil", "un produit passe sous son seuil" }, new[] { "quantite" },         "Un produit passe sous son seuil de stock"),
    };

    /// <summary>Une action que l'orchestrateur sait faire.</summary>
    public sealed record Action(string Cle, string[] Phrases, string Libelle);

    public static readonly IReadOnlyList<Action> Actions = new[]
    {
        new Action("creer_tache",        new[] { "creer une tache", "creer une tache pour", "avertir", "m'avertir", "m avertir", "rappeler" }, "Créer une tâche (dans le module Tâches)"),
        new Action("creer_demande_achat",new[] { "creer une demande d'achat", "creer une demande d achat", "preparer une demande d'achat", "preparer une demande d achat" }, "Créer une demande d'achat en brouillon"),
    };

    // ============================================================ l'analyse
    /// <summary>
    /// <c>une inspection échoue → une tâche est créée</c> en français, ou la raison du
    /// refus (qu'on montre à l'utilisateur — phrase de règle non comprise).
    /// </summary>
    public sealed record Regle(string EvenementCle, string? Champ, string? Operateur, string? Valeur, string ActionCle, string? ActionTexte);
    public sealed record Analyse(Regle? Regle, string? Erreur);

    /// <summary>Minuscules, sans accent, espaces simples — pour reconnaître malgré la casse.</summary>
    public static string Sans(string s)
    {
        // FormD splits accented letters into a base letter and a combining mark, and the loop
        // below drops the mark. Typographic apostrophes become ASCII ones, so "d’achat" matches
        // "d'achat".
        string f = (s ?? "").Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
        StringBuilder b = new();
        foreach (char c in f)
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                b.Append(c == '’' ? '\'' : c);
        return Regex.Replace(b.ToString(), @"\s+", " ");
    }

    // « supérieur à », « plus de », « au-dessus de » sont réels — sans « inférieur à »,
    // le langage ne saurait dire l'essentiel de ses seuils. Le plus long d'abord : « est »
    // est un frère de « est supérieur à », il ne doit pas passer avant.
    private static readonly (string Phrase, string Op)[] Operateurs =
    {
        ("depasse", ">"), ("est superieur a", ">"), ("superieur a", ">"), ("plus de", ">"), ("plus que", ">"), ("au-dessus de", ">"),
        ("est inferieur a", "<"), ("inferieur a", "<"), ("moins de", "<"), ("moins que", "<"), ("sous", "<"),
        ("est egal a", "="), ("egale", "="), ("est", "="), ("=", "="),
    };

    /// <summary>Les champs qu'on peut nommer AVANT l'opérateur — un seul mot connu, ou la règle ne se comprend pas.</summary>
    private static readonly string[] ChampsConnus = { "montant", "defauts", "gravite", "quantite" };

    /// <summary>
    /// L'analyse. Forme <c>quand <i>événement</i> [champ opérateur valeur] alors <i>action</i>[: texte]</c>.
    /// </summary>
    public static Analyse Analyser(string phrase)
    {
        if (string.IsNullOrWhiteSpace(phrase))
            return new Analyse(null, "Écrivez une règle, par exemple : « Quand un écart de rapprochement dépasse 500, créer une tâche : vérifier la facture ».");
        if (phrase.Length > 500)
            return new Analyse(null, "La règle ne peut pas dépasser 500 caractères.");

        // Whitespace is collapsed and the text is composed (FormC) before normalizing, so the
        // positions found in s line up with brut.
        string brut = Regex.Replace(phrase.Trim(), @"\s+", " ").Normalize(NormalizationForm.FormC);
        string s = Sans(brut);

        if (!s.StartsWith("quand ", StringComparison.Ordinal))
            return new Analyse(null, "La règle doit commencer par « Quand ».");

        // « alors » ou une virgule sépare le si et le faire
        int sep = s.IndexOf(" alors ", StringComparison.Ordinal);
        // The comma is the separator only when no " alors " is found. A comma at index 0 is not
        // accepted.
        int premier = Regex.Match(s, @"(?<!\d),|,(?!\d)").Index;
        int quand, alors;
        if (sep >= 0) { quand = sep; alors = " alors ".Length; }
        else if (premier > 0) { quand = premier; alors = 1; }
        else return new Analyse(null, "Séparez la condition de l'action avec « alors » (ou une virgule).");

        // Indices found in the normalized copy s are reused on brut, since both have collapsed
        // whitespace and Sans drops only combining marks after FormD. Example: "Quand ..., créer"
        // gives the same comma index in both.
        string si = s[6..Math.Max(6, quand)].Trim();
        string actionBrut = s[(quand + alors)..].Trim();
        // The action text is cut from the raw sentence so the task keeps its accents and case. The
        // length guard falls back to the normalized text if the two strings differ in length.
        string actionOrigine = brut.Length >= quand + alors ? brut[(quand + alors)..].Trim() : actionBrut;

        // ----- l'événement
        Evenement? evenement = null;
        string restant = si;
        foreach (var e in Evenements)
        {
            // An event's phrases are tried longest first, so a longer phrase wins over a prefix of
            // it, as with "un ecart de rapprochement est detecte" over "un ecart de
            // rapprochement". The events are tried in list order, and the first one that matches
            // is kept.
            foreach (var phrase2 in e.Phrases.OrderByDescending(x => x.Length))
                if (si.StartsWith(phrase2, StringComparison.Ordinal)) { evenement = e; restant = si[phrase2.Length..].Trim(); break; }
            if (evenement is not null) break;
        }
        if (evenement is null)
            return new Analyse(null, "Événement non reconnu. Choisissez parmi : " + string.Join(" ; ", Evenements.Select(e => e.Libelle.ToLowerInvariant())) + ".");

        // ----- la condition optionnelle
        string? champ = null, op = null, valeur = null;
        // A leading connector such as "et que", "si", "dont" or "avec" is removed before the
        // condition is read.
        restant = Regex.Replace(restant, @"^(et que|et|si|dont|avec)\s+", "").Trim();
        // « la valeur du stock tombe … » : l'article d'entrée n'est pas un champ.
        restant = Regex.Replace(restant, @"^(les|la|le|l')\s*", "").Trim();
        if (restant.Length > 0)
        {
            bool trouve2 = false;
            // Operators are tried longest first, so "est superieur a" wins over its prefix "est".
            foreach (var (phrase2, mot) in Operateurs.OrderByDescending(x => x.Phrase.Length))
            {
                // The optional first word must be lowercase letters or an apostrophe. The value
                // takes everything after the operator, so "montant depasse 500 $" gives the value
                // "500 $".
                var m = Regex.Match(restant, @"^(?:(?<champ>[a-z']+)\s+)?" + Regex.Escape(phrase2) + @"\s*(?<val>.+)$");
                if (!m.Success) continue;
                string? c = m.Groups["champ"].Success ? m.Groups["champ"].Value.Trim() : null;
                // Le premier mot n'est un champ que s'il est connu — sinon c'est la valeur
                // même (« la facture est en ecart » → champ « est », valeur « en ecart »).
                if (c is not null && !ChampsConnus.Contains(c))
                {
                    // For the bare "est" or "=", an unknown first word means this reading is
                    // dropped instead of treating the word as the field.
                    if (phrase2 == "est" || phrase2 == "=") continue;
                    c = null;
                }
                // With no field named, the event's first field is used. "Un ecart de rapprochement
                // depasse 500" therefore compares "montant".
                champ = c ?? evenement.Champs[0];
                if (!evenement.Champs.Contains(champ))
                    return new Analyse(null, $"Pour « {evenement.Libelle.ToLowerInvariant()} », le champ possible est : {string.Join(", ", evenement.Champs)}.");
                op = mot;
                // Spaces are removed and a comma becomes a point, so "1 500,50" becomes "1500.50"
                // and is then parsed with the invariant culture.
                valeur = m.Groups["val"].Value.Trim().TrimEnd('$', ' ').Replace(" ", "").Replace(',', '.');
                trouve2 = true;
                break;
            }
            if (!trouve2)
                return new Analyse(null, $"Condition non comprise : « {restant} ». Exemple : « dépasse 500 ».");

            // la gravité s'écrit en mots — elle se compare dans son ordre (mineure → critique)
            if (champ == "gravite")
            {
                var v = valeur ?? "";
                // Severity is stored as a rank so that the comparison with > or < keeps the order
                // minor 0, major 1, critical 2. Any other word is refused.
                v = v switch
                {
                    "mineur" or "mineure" or "mineurs" or "mineures" => "0",
                    "majeur" or "majeure" or "majeurs" or "majeures" => "1",
                    "critique" or "critiques" => "2",
                    _ => null!,
                };
                if (v is null) return new Analyse(null, "La gravité doit être mineure, majeure ou critique.");
                valeur = v;
            }
            else if (!decimal.TryParse(valeur, NumberStyles.Number, CultureInfo.InvariantCulture, out _))
                return new Analyse(null, $"« {valeur} » n'est pas un nombre.");
        }

        // ----- l'action
        Action? action = null;
        string apresAction = "";
        foreach (var a in Actions)
        {
            foreach (var phrase2 in a.Phrases.OrderByDescending(x => x.Length))
                if (actionBrut.StartsWith(phrase2, StringComparison.Ordinal))
                {
                    action = a;
                    // A colon anywhere in the original action text starts the task text. Without a
                    // colon, whatever follows the recognized phrase is kept.
                    var deux = actionOrigine.IndexOf(':');
                    string apres = deux >= 0 ? actionOrigine[(deux + 1)..].Trim()
                                  : actionOrigine.Length > phrase2.Length ? actionOrigine[phrase2.Length..].Trim() : "";
                    apresAction = apres;
                    break;
                }
            if (action is not null) break;
        }
        if (action is null)
            return new Analyse(null, "Action non reconnue. Actions possibles : " + string.Join(" ; ", Actions.Select(a => a.Libelle.ToLowerInvariant())) + ".");
        // The task text is capped at 300 characters, the same limit Gabarit applies to its output.
        if (apresAction.Length > 300) apresAction = apresAction[..300];

        return new Analyse(new Regle(evenement.Cle, champ, op, valeur, action.Cle, apresAction.Length == 0 ? null : apresAction), null);
    }

    /// <summary>
    /// La condition s'applique-t-elle à ce contexte ? Une condition absente (champ nul) est
    /// vraie par définition — la règle « toujours ». Un champ inconnu du contexte n'est pas
    /// jugé à sa place : faux.
    /// </summary>
    public static bool Condition(string? champ, string? op, string? valeur, IReadOnlyDictionary<string, decimal> contexte)
    {
        // If any part of the condition is missing, the rule always fires.
        if (string.IsNullOrEmpty(champ) || string.IsNullOrEmpty(op) || string.IsNullOrEmpty(valeur)) return true;
        // A field missing from the context makes the condition false rather than guessed.
        if (!contexte.TryGetValue(champ, out var actuel)) return false;
        // A threshold that does not parse makes the condition false. Analyser only stores values
        // that parse or severity ranks.
        if (!decimal.TryParse(valeur, NumberStyles.Number, CultureInfo.InvariantCulture, out var seuil)) return false;
        return op switch
        {
            ">" => actuel > seuil,
            "<" => actuel < seuil,
            "=" => actuel == seuil,
            _   => false,
        };
    }

    /// <summary>
    /// Ce que dit la tâche, cette phrase-là, ICI. <c>{documentReference}</c>,
    /// <c>{montant}</c>… sont remplacés par le contexte de l'événement ; sans modèle elle
    /// dit ce qu'elle a vu — le titre-libellé de l'événement, le type du document.
    /// </summary>
    public static string Gabarit(string? modele, IReadOnlyDictionary<string, string> valeurs, string parDefaut)
    {
        string t = string.IsNullOrWhiteSpace(modele) ? parDefaut : modele;
        // Placeholders are matched without regard to case, so "{Montant}" is filled from the
        // "montant" key. Values are substituted in dictionary order, and a value containing
        // another placeholder can be replaced again by a later key.
        foreach (var (cle, valeur) in valeurs) t = t.Replace("{" + cle + "}", valeur, StringComparison.OrdinalIgnoreCase);
        // The result is cut to at most 300 characters.
        return t.Length <= 300 ? t : t[..300];
    }
}
