using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Tenant.Domain.B4;

/// <summary>
/// BLOC 4 étape 4 — Le workflow d'approvisionnement.
///
/// Le cycle complet : une DEMANDE → approuvée → convertie en BON DE COMMANDE → envoyé →
/// reçu → conciliée avec la FACTURE fournisseur. Comme pour le 3-way match, ces fonctions
/// décident la **permission de transition**, la **validation** d'une demande et les
/// **quantités restantes** d'un bon de commande — la logique métier critique d'un module.
/// </summary>
public static class Approvisionnement
{
    /// <summary>
    /// FSM (B4_004) — d'un état à l'autre, une seule porte est ouverte ; tout le reste est fermé. « Approuvée »
    /// et « refusée » sont toutes deux atteintes depuis « soumise ».
    /// </summary>
    public static bool TransitionPermise(RequisitionStatus de, RequisitionStatus vers) => (de, vers) switch
    {
        (RequisitionStatus.Draft, RequisitionStatus.Submitted) => true,
        (RequisitionStatus.Submitted, RequisitionStatus.Approved or RequisitionStatus.Rejected) => true,
        (RequisitionStatus.Approved, RequisitionStatus.Converted) => true,
        _ => false,
    };

    const int MaxLignesDemande = 200;

    /// <summary>Une demande d'achat est-elle bien formée pour être soumise ? Sinon, le PREMIER grief posé.</summary>
    public static string? ValiderDemande(PurchaseRequisition d)
    {
        // Checks run in this fixed order and the first failure is returned, so a user sees one
        // message at a time. Null means the request can be submitted.
        if (string.IsNullOrWhiteSpace(d.RequesterName))
            return "Le nom du demandeur est requis.";
        if (d.Lines.Count == 0)
            return "Ajoutez au moins une ligne à la demande d'achat.";
        if (d.Lines.Count > MaxLignesDemande)
            return $"Une demande ne peut pas dépasser {MaxLignesDemande} lignes.";

        foreach (var l in d.Lines)
        {
            if (string.IsNullOrWhiteSpace(l.Description))
                return "Chaque ligne a besoin d'une description.";
            // Plafonds : aligner le domaine sur la validation du commit (le domaine fait foi pour ses propres données).
            if (l.Description.Length > 300)
                return "Une description ne peut pas dépasser 300 caractères.";
            // The same message covers zero, negative and more than one million.
            if (l.Quantity <= 0 || l.Quantity > 1_000_000m)
                return "La quantité d'une ligne doit être plus grande que zéro.";
            if (l.EstimatedUnitCost < 0 || l.EstimatedUnitCost > 10_000_000m)
                return "Le coût estimé d'une ligne est invraisemblable.";
        }

        // A null justification passes; only its length is limited.
        if (d.Justification is { Length: > 2000 })
            return "La justification ne peut pas dépasser 2 000 caractères.";

        return null;
    }

    /// <summary>Coût total estimé.</summary>
    public static decimal TotalEstime(PurchaseRequisition d) =>
        Math.Round(d.Lines.Sum(l => l.Quantity * l.EstimatedUnitCost), 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Peut-on recevoir ces quantités ? Une ligne ne reçoit jamais plus que commandé : </summary>
    /// <remarks>
    /// l'excédent ne doit PAS entrer en stock — il arrive du fournisseur sans BC, et ce sont des « extras » à
    /// rattacher à un dossier (ou à refuser), pas de l'inventaire libre.
    /// </remarks>
    public static string? ValiderReception(IEnumerable<(PurchaseOrderLine Ligne, decimal Quantite)> lignes)
    {
        bool algunRecibido = false;
        foreach (var (l, q) in lignes)
        {
            if (q < 0) return "Une quantité reçue ne peut pas être négative.";
            // Zero lines are skipped, but the receipt is rejected unless at least one line has a
            // positive quantity.
            if (q == 0) continue;
            algunRecibido = true;
            // Compares the cumulative total (already received plus this receipt) to the ordered
            // quantity, so receiving exactly the ordered quantity passes and a single unit more
            // fails.
            if (l.QuantityReceived + q > l.Quantity)
                return $"« {l.Description} » : reçu {l.QuantityReceived + q:0.##} pour {l.Quantity:0.##} commandés. Refusez l'excédent ou corrigez le bon de commande.";
        }
        return algunRecibido ? null : "Indiquez au moins une quantité reçue.";
    }

    /// <summary>Statut du bon de commande après une réception.</summary>
    public static PurchaseOrderStatus StatutApresReception(IEnumerable<PurchaseOrderLine> lignes)
    {
        // Section lines carry no quantity and are ignored; an order made only of sections stays
        // Sent.
        var vraies = lignes.Where(l => l.Kind != DocLineKind.Section).ToList();
        if (vraies.Count == 0) return PurchaseOrderStatus.Sent;
        // Received only when every real line is fully received; any receipt short of that gives
        // PartiallyReceived.
        if (vraies.All(l => l.QuantityReceived >= l.Quantity)) return PurchaseOrderStatus.Received;
        if (vraies.Any(l => l.QuantityReceived > 0)) return PurchaseOrderStatus.PartiallyReceived;
        return PurchaseOrderStatus.Sent;
    }

    // ----------------------------------------------------------------------
    // B4_012 — Rapprochement facture ↔ bon de commande ↔ réception
    // ----------------------------------------------------------------------

    /// <summary>
    /// Normalisation pour comparer des descriptions (B4_012).</summary>
    /// <remarks>
    /// Sans elle, « Élingue 2t » et « elingue 2t » ne se rapprochent pas et une ligne identique sur les deux
    /// documents est déclarée introuvable. Volontairement simple (minuscules, accents, espaces, ponctuation) : on
    /// rapproche une facture de ce qui a été commandé, pas un moteur de recherche.
    /// </remarks>
    public static string Normaliser(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return "";
        // FormD splits accented letters into a base letter and a combining mark, and the loop
        // below drops those marks.
        var t = s.Trim().ToLowerInvariant().Normalize(System.Text.NormalizationForm.FormD);
        var sb = new System.Text.StringBuilder();
        foreach (var ch in t)
        {
            if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch) == System.Globalization.UnicodeCategory.NonSpacingMark)
                continue;       // accent séparé
            sb.Append(char.IsLetterOrDigit(ch) ? ch : ' ');
        }
        // Punctuation was turned into spaces; splitting and rejoining collapses runs of whitespace
        // into single spaces.
        return string.Join(' ', sb.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Rapproche la facture fournisseur (3ᵉ volet du B4) du bon de commande et des réceptions :
    /// facturé vs commandé vs reçu. Selon la RÈGLE DES 3, un paiement n'est libéré que si les trois concordent.
    /// </summary>
    /// <remarks>
    /// Tolérance : un désaccord de quelques cents n'est pas un vrai litige (arrondi) ; sans facture, on
    /// vérifie ce qui a été reçu.</remarks>
    public static Resultat Rapprocher(
        IReadOnlyList<LigneCommande> commande,
        IReadOnlyList<LigneFacture> facture,
        decimal sousTotalFacture,
        Tolerance? tol = null)
    {
        tol ??= new Tolerance();
        var ecarts = new List<Ecart>();

        // Sans facture : on vérifie simplement que le fournisseur ne facture pas plus que reçu.
        if (facture.Count == 0)
        {
            // With no invoice lines, only the invoice subtotal is checked, against the received
            // cost at the ordered unit cost, rounded to cents.
            var coutRecu = Math.Round(commande.Sum(l => l.QuantiteRecue * l.CoutUnitaire), 2, MidpointRounding.AwayFromZero);
            // The tolerance is the larger of the absolute amount and the percentage of the
            // received cost: 500 $ received at 2 % allows 10 $, while 20 $ received still allows 1
            // $.
            var tolerance = Math.Max(tol.MontantAbsolu, coutRecu * tol.PourcentagePrix / 100m);
            if (sousTotalFacture > coutRecu + tolerance)
                ecarts.Add(new Ecart("FACTURE_SUP_RECU", $"Facturé {sousTotalFacture:0.00} $ pour {coutRecu:0.00} $ reçus.", sousTotalFacture - coutRecu));
            return Conclure(ecarts);
        }

        var utilisees = new HashSet<Guid>();

        // Quantité et prix facturés, par ligne du bon de commande rapprochée.
        var quantiteFacturee = new Dictionary<Guid, (decimal Quantite, decimal PrixUnitaire)>();
        for (int i = 0; i < facture.Count; i++)
        {
            var lf = facture[i];
            var cle = Normaliser(lf.Description);

            // Ligne du bon de commande de même description.
            var lc = commande.FirstOrDefault(c => !utilisees.Contains(c.Id) && Normaliser(c.Description) == cle && cle.Length > 0);

            // …sinon, repli par POSITION, mais seulement quand la structure est bien la même.
            //
            // Garde-fou : la position ne valide PAS une différence de libellé, elle l'ignore. On ne suit donc la
            // position que si le nombre de lignes correspond ; sinon la ligne reste introuvable.
            if (lc is null && commande.Count == facture.Count && !utilisees.Contains(commande[i].Id))
                lc = commande[i];

            if (lc is null)
            {
                // An unmatched line's amount is its own extended value, rounded to cents, so it
                // still counts toward the total variance.
                ecarts.Add(new Ecart("LIGNE_NON_COMMANDEE", $"« {lf.Description} » est facturé mais ne figure pas au bon de commande.", Math.Round(lf.Quantite * lf.PrixUnitaire, 2, MidpointRounding.AwayFromZero)));
                continue;
            }
            utilisees.Add(lc.Id);
            quantiteFacturee[lc.Id] = (lf.Quantite, lf.PrixUnitaire);

            // Écart de prix — tolérance : le plus grand du montant absolu réparti sur la quantité facturée et du
            // pourcentage du coût commandé.
            decimal tolPrix = Math.Max(tol.MontantAbsolu / Math.Max(1m, lf.Quantite), lc.CoutUnitaire * tol.PourcentagePrix / 100m);
            if (lf.PrixUnitaire > lc.CoutUnitaire + tolPrix)
                ecarts.Add(new Ecart("PRIX", $"« {lc.Description} » : prix facturé {lf.PrixUnitaire:0.00} $ contre {lc.CoutUnitaire:0.00} $ commandé.", Math.Round((lf.PrixUnitaire - lc.CoutUnitaire) * lf.Quantite, 2, MidpointRounding.AwayFromZero)));

            // Quantité facturée > commandé (tolérance absolue sur le volume).
            if (lf.Quantite > lc.Quantite + tol.QuantiteAbsolue)
                ecarts.Add(new Ecart("QTE_SUP_COMMANDEE", $"« {lc.Description} » : {lf.Quantite:0.##} facturés pour {lc.Quantite:0.##} commandés.", Math.Round((lf.Quantite - lc.Quantite) * lf.PrixUnitaire, 2, MidpointRounding.AwayFromZero)));
            // Facturé > reçu (la facture devrait suivre la réception).
            else if (lf.Quantite > lc.QuantiteRecue + tol.QuantiteAbsolue)
                ecarts.Add(new Ecart("QTE_SUP_RECUE", $"« {lc.Description} » : {lf.Quantite:0.##} facturés mais {lc.QuantiteRecue:0.##} reçus.", Math.Round((lf.Quantite - lc.QuantiteRecue) * lf.PrixUnitaire, 2, MidpointRounding.AwayFromZero)));
        }

        return Conclure(ecarts);
    }

    private static Resultat Conclure(List<Ecart> ecarts) => new(
        ecarts.Count == 0 ? MatchStatus.Matched : MatchStatus.Variance,
        Math.Round(ecarts.Sum(e => Math.Abs(e.Montant)), 2, MidpointRounding.AwayFromZero),
        ecarts);

    /// <summary>Vrai si un écart bloque le paiement (règle des 3). <c>null</c> = pas encore rapproché.</summary>
    public static bool PaiementBloque(MatchStatus? statut) => statut == MatchStatus.Variance;

    /// <summary>Une ligne de bon de commande (description + quantité commandée + coût + déjà reçu).</summary>
    public sealed record LigneCommande(Guid Id, int Numero, string Description, decimal Quantite, decimal CoutUnitaire, decimal QuantiteRecue);

    /// <summary>Une ligne de facture fournisseur.</summary>
    public sealed record LigneFacture(string Description, decimal Quantite, decimal PrixUnitaire);

    /// <summary>Tolérances de rapprochement (évite les faux écarts d'arrondi).</summary>
    public sealed record Tolerance(decimal PourcentagePrix = 2m, decimal QuantiteAbsolue = 0m, decimal MontantAbsolu = 1m);

    /// <summary>Un écart, en montant (pour le totaliser et relancer le fournisseur).</summary>
    public sealed record Ecart(string Code, string Message, decimal Montant);

    /// <summary>Résultat du rapprochement : statut + écarts ($) + détail.</summary>
    public sealed record Resultat(MatchStatus Statut, decimal EcartTotal, List<Ecart> Ecarts);
}
