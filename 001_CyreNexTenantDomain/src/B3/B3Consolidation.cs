using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreNex.Tenant.Domain.B3;

/// <summary>
/// Consolidation légale des comptes d'un groupe, pour les utilisateurs avancés.
/// Vous partez des soldes de vérification des entités et des paires d'éléments
/// qui se répondent — votre créance chez l'une est la dette de l'autre. Le
/// programme additionnera tout, puis retranchera ces réciproques : il reste ce
/// que le groupe doit réellement à l'extérieur et ce qu'il détient réellement à
/// l'extérieur.
///
/// Pourquoi ce n'est pas si simple : vos intérêts minoritaires dans une filiale
/// détenue à moins de 100 %, l'élimination du placement contre son capital-actions,
/// et les écarts de conversion quand une filiale est étrangère sont distincts.
/// Ici nous traitons l'addition et l'élimination des réciproques ; les autres
/// éliminations ne sont pas devinées.
/// </summary>
public static class B3Consolidation
{
    public const string Avertissement =
        "Consolidation par addition des soldes et élimination des soldes réciproques définis. "
        + "Les intérêts minoritaires, les écarts de conversion et l'élimination du placement "
        + "contre le capital ne sont traités que si vous les définissez comme règles. "
        + "À valider avec votre CPA.";

    public sealed record Solde(Guid EntiteId, string Compte, string Nom, int Type, decimal Montant);
    public sealed record Regle(string Libelle, Guid EntiteA, string CompteA, Guid EntiteB, string CompteB);

    public sealed record LigneElim(Guid EntiteId, string Compte, decimal Debit, decimal Credit);
    public sealed record Elimination(string Libelle, decimal Montant, IReadOnlyList<LigneElim> Lignes);
    public sealed record Ecart(string Libelle, decimal SoldeA, decimal SoldeB, decimal Difference, string Raison);

    public sealed record LigneConso(string Compte, string Nom, int Type, decimal AvantElimination, decimal Eliminations, decimal Consolide);

    public sealed record Etats(
        decimal Actif, decimal Passif, decimal Avoir, decimal Revenus, decimal Charges, decimal ResultatNet, decimal Ecart);

    public sealed record Resultat(
        IReadOnlyList<LigneConso> Balance,
        IReadOnlyList<Elimination> Eliminations,
        IReadOnlyList<Ecart> Ecarts,
        IReadOnlyList<string> Avis,
        Etats Etats);

    public static Resultat Consolider(
        IReadOnlyCollection<Solde> soldes,
        IReadOnlyCollection<Regle> regles,
        IReadOnlyDictionary<Guid, decimal>? participations = null)
    {
        // Notices, eliminations and differences are returned, never thrown. Callers must read
        // them.
        var avis = new List<string>();
        var eliminations = new List<Elimination>();
        var ecarts = new List<Ecart>();

        // Une balance doit être équilibrée : total des débits = total des crédits.
        foreach (var e in soldes.GroupBy(s => s.EntiteId))
        {
            // Amounts are signed: debits are positive and credits negative, so a balanced entity
            // sums to exactly zero.
            var deseq = e.Sum(s => s.Montant);
            if (deseq != 0m)
                avis.Add($"Une balance de vérification est déséquilibrée de {deseq:0.00} $ : importation incomplète ou erronée.");
        }

        // Only holdings under 100 % are flagged. Entities absent from the dictionary produce no
        // notice.
        if (participations is not null)
            foreach (var p in participations.Where(p => p.Value < 100m))
                avis.Add($"Participation de {p.Value:0.##} % : les intérêts minoritaires ne sont pas calculés.");

        // Élimination des soldes réciproques : on retire la part sur laquelle les
        // deux se répondent. Un écart subsiste souvent (transaction non comptabilisée
        // des deux côtés, décalage d'une période, taux de change) ; il est montré à
        // part au lieu d'être caché dans la consolidation.
        decimal Solde(Guid e, string c) => soldes.Where(s => s.EntiteId == e && s.Compte == c).Sum(s => s.Montant);

        foreach (var r in regles)
        {
            // Each rule reads the gross balances, not balances already reduced by earlier rules.
            // Two rules on the same account therefore each see the full amount.
            var a = Solde(r.EntiteA, r.CompteA);
            var b = Solde(r.EntiteB, r.CompteB);

            // A pair with nothing on either side is skipped silently, producing neither an
            // elimination nor a difference.
            if (a == 0 && b == 0) continue;

            // On n'élimine que lorsque les deux côtés s'opposent. S'ils ont le
            // même sens, l'élimination est illusoire et il faut signaler.
            if (a != 0 && b != 0 && Math.Sign(a) != Math.Sign(b))
            {
                // Only the part both sides share is eliminated. For example, a = 1000 and b = -800
                // eliminate 800 and leave a difference of 200 (a + b).
                var montant = Math.Min(Math.Abs(a), Math.Abs(b));
                var lignes = new List<LigneElim>
                {
                    a > 0 ? new(r.EntiteA, r.CompteA, 0, montant) : new(r.EntiteA, r.CompteA, montant, 0),
                    b > 0 ? new(r.EntiteB, r.CompteB, 0, montant) : new(r.EntiteB, r.CompteB, montant, 0),
                };
                eliminations.Add(new Elimination(r.Libelle, montant, lignes));

                // The difference is reported here, but the elimination above still applies.
                if (Math.Abs(a) != Math.Abs(b))
                    ecarts.Add(new Ecart(r.Libelle, a, b, a + b,
                        "Les deux soldes ne se répondent pas : écart de réciprocité à expliquer (écriture manquante, décalage de date, devise)."));
            }
            else
            {
                ecarts.Add(new Ecart(r.Libelle, a, b, a + b,
                    a == 0 || b == 0 ? "Un seul côté porte un solde : rien n'est éliminé."
                                     : "Les deux soldes ont le même sens : rien n'est éliminé."));
            }
        }

        // Consolidation par addition, puis les éliminations. On additionne par
        // compte : deux entités comptent souvent les mêmes comptes, la consolidation
        // les fusionne au lieu de les empiler deux fois.
        var elimParCompte = eliminations.SelectMany(e => e.Lignes)
            .GroupBy(l => l.Compte)
            .ToDictionary(g => g.Key, g => g.Sum(l => l.Debit - l.Credit));

        var balance = soldes
            .GroupBy(s => s.Compte)
            .Select(g =>
            {
                var brut = g.Sum(s => s.Montant);
                var elim = elimParCompte.TryGetValue(g.Key, out var x) ? x : 0m;
                // The name and type come from whichever entity's record appears first. Differing
                // names or types for the same account across entities are not checked.
                return new LigneConso(g.Key, g.First().Nom, g.First().Type, brut, elim, brut + elim);
            })
            .OrderBy(l => l.Compte, StringComparer.Ordinal)
            .ToList();

        // 1 actif, 2 passif, 3 avoir, 4 revenus, 5 charges.
        // Types 2, 3 et 4 sont créditeurs : on les ramène dans le sens naturel.
        decimal T(int type) => balance.Where(l => l.Type == type).Sum(l => l.Consolide);

        var actif = T(1);
        // Credit-side totals are negative, so they are negated. For example, liabilities summing
        // to -5000 are shown as 5000.
        var passif = -T(2);
        var avoir = -T(3);
        var revenus = -T(4);
        var charges = T(5);
        // For example, revenue of 12000 and expenses of 9000 give a net result of 3000.
        var resultat = revenus - charges;

        // On remet le résultat net dans l'avoir des propriétaires pour que les deux
        // côtés du bilan coïncident.
        var etats = new Etats(
            Actif: actif,
            Passif: passif,
            Avoir: avoir,
            Revenus: revenus,
            Charges: charges,
            ResultatNet: resultat,
            Ecart: actif - (passif + avoir + resultat));

        // The balance is sorted by account with ordinal comparison, so the order does not depend
        // on culture.
        return new Resultat(balance, eliminations, ecarts, avis, etats);
    }
}
