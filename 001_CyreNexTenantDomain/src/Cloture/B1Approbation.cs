using System.Text.Json;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Tenant.Domain.Cloture;

/// <summary>
/// Bloc 1 phase B — la logique pure de l'approbation des paiements : libellé d'un type, choix de la
/// règle applicable, lecture du circuit enregistré, validation d'une règle et décision d'une étape.
/// Rien ici ne touche à la base ni à l'e-mail — ce sont des fonctions testables sans infrastructure.
/// </summary>
public static class B1Approbation
{
    /// <summary>Libellé affiché d'un type de document soumis à approbation.</summary>
    public static string NomType(ApprovalDocType t) => t switch
    {
        ApprovalDocType.VendorBill => "Facture fournisseur",
        ApprovalDocType.Expense => "Dépense",
        ApprovalDocType.ManualJournal => "Écriture manuelle",
        ApprovalDocType.Payroll => "Paie",
        _ => t.ToString(),
    };

    /// <summary>
    /// Choisit la règle qui s'applique à un document : il faut que son seuil atteigne (≤ montant) et
    /// ne soit pas dépassé (&lt; montant si le seuil maximal est renseigné), qu'il porte sur le bon
    /// type et que la règle soit active. S'il y en a plusieurs, la plus spécifique l'emporte — le
    /// seuil le plus élevé (une règle « 10 000 $ et plus » prime sur « 1 000 $ et plus ») ; à égalité,
    /// la première par nom, pour un résultat stable.
    /// </summary>
    public static ApprovalRule? ChoisirRegle(IEnumerable<ApprovalRule> regles, ApprovalDocType type, decimal montant) =>
        regles.Where(r => r.IsActive && r.DocType == type && montant >= r.MinAmount
                          && (r.MaxAmount is null || montant < r.MaxAmount) && r.Steps.Count > 0)
              .OrderByDescending(r => r.MinAmount).ThenBy(r => r.Name)
              .FirstOrDefault();

    /// <summary>Les étapes d'une règle, ordonnées 1-based depuis les pas du modèle.</summary>
    public static List<Etape> Etapes(ApprovalRule r) =>
        r.Steps.OrderBy(s => s.StepOrder).Select((s, i) => new Etape(i + 1, NormaliserRole(s.RequiredRole), Propre(s.ApproverEmail))).ToList();

    /// <summary>Le rôle d'une étape, normalisé : tout ce qui n'est pas « Owner » est traité comme « Admin ».</summary>
    public static string NormaliserRole(string? role) =>
        string.Equals(role?.Trim(), "Owner", StringComparison.OrdinalIgnoreCase) ? "Owner" : "Admin";

    private static string? Propre(string? c) => string.IsNullOrWhiteSpace(c) ? null : c.Trim();

    /// <summary>
    /// Valide une règle avant enregistrement. Renvoie le message d'erreur, ou <c>null</c> si la règle
    /// est acceptable — nom renseigné, seuils cohérents, une à cinq étapes, courriels d'approbateurs
    /// plausibles.
    /// </summary>
    public static string? ValiderRegle(ApprovalRule r)
    {
        // Length is measured after trimming, so surrounding spaces do not count toward the 120.
        if (string.IsNullOrWhiteSpace(r.Name) || r.Name.Trim().Length > 120) return "Le nom de la règle est requis (120 caractères au plus).";
        if (r.MinAmount < 0) return "Le seuil minimal ne peut pas être négatif.";
        // The maximum is exclusive in ChoisirRegle, so it must exceed the minimum for any amount
        // to fit. For example, min 1 000 and max 10 000 covers 1 000 to 9 999.99.
        if (r.MaxAmount is { } max && max <= r.MinAmount) return "Le seuil maximal doit être supérieur au seuil minimal.";
        if (r.Steps.Count is < 1 or > 5) return "Une règle compte de 1 à 5 étapes.";
        if (!Enum.IsDefined(typeof(ApprovalDocType), r.DocType)) return "Type de document inconnu.";
        foreach (var s in r.Steps)
            if (s.ApproverEmail is { Length: > 0 } c && (c.Length > 254 || !c.Contains('@') || c.Any(char.IsWhiteSpace)))
                return "Un courriel d'approbateur n'est pas valide.";
        return null;
    }

    /// <summary>Lit le circuit d'une demande. Un JSON illisible donne un circuit vide (la décision sera refusée proprement).</summary>
    public static List<Etape> LireEtapes(string json)
    {
        // A JSON "null" yields null and malformed text throws. Both end up as an empty circuit
        // instead of an exception.
        try { return JsonSerializer.Deserialize<List<Etape>>(json) ?? new(); }
        catch (JsonException) { return new(); }
    }

    /// <summary>Vrai si deux courriels désignent la même personne (insensible à la casse et aux espaces).</summary>
    private static bool Meme(string? a, string? b) =>
        !string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b) && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Peut-on décider l'étape en cours de cette demande ? Il faut que la demande soit en attente, que
    /// le décideur n'en soit ni le demandeur ni l'auteur du document, qu'il n'ait pas déjà approuvé une
    /// étape, que son rôle corresponde et, si l'étape est réservée à quelqu'un nommément, qu'il en soit le titulaire.
    /// Renvoie (valide, message d'erreur — non nul seulement si non valide).
    /// </summary>
    public static (bool Valide, string? Erreur) PeutDecider(ApprovalRequest r, string courriel, IEnumerable<string> roles, string? createurDocument = null)
    {
        if (r.Status != ApprovalStatus.Pending) return (false, "Cette demande est déjà décidée.");
        var toutes = roles.ToList();
        // The step is matched on its stored rank, not its list position. An empty or unreadable
        // circuit matches nothing, so the decision is refused here.
        var etape = LireEtapes(r.StepsJson).FirstOrDefault(e => e.Ordre == r.CurrentStep);
        if (etape is null) return (false, "Étape d'approbation introuvable.");
        bool estOwner = toutes.Any(x => x.Equals("Owner", StringComparison.OrdinalIgnoreCase));
        bool estAdmin = estOwner || toutes.Any(x => x.Equals("Admin", StringComparison.OrdinalIgnoreCase));

        // Requesters and document authors can never decide any step, whatever their role. Emails
        // are compared ignoring case and surrounding spaces, and a blank email on either side
        // never matches.
        if (Meme(courriel, r.CreatedByEmail) || Meme(courriel, createurDocument))
            return (false, "Vous ne pouvez pas approuver ce que vous avez vous-même créé ou demandé : un autre administrateur doit décider.");
        // Only approvals are counted, so one person cannot approve two steps of the same request.
        // Earlier rejections need no check, since a rejection already ends the request.
        if (r.Decisions.Any(d => d.Approved && Meme(d.ByEmail, courriel)))
            return (false, "Vous avez déjà approuvé une étape de cette demande : une autre personne doit approuver l'étape suivante.");

        var role = etape.Role;
        // Owner implies Admin, so an Admin step accepts an Owner, but an Owner step accepts only
        // an Owner.
        if (role == "Owner" ? !estOwner : !estAdmin)
            return (false, role == "Owner" ? "Cette étape est réservée au propriétaire de l'entreprise." : "Cette étape est réservée à un administrateur.");
        // A named approver narrows the step further; the role check above must still pass.
        if (etape.Courriel is not null && !Meme(courriel, etape.Courriel))
            return (false, $"Cette étape doit être décidée par {etape.Courriel}.");
        return (true, null);
    }

    /// <summary>
    /// Applique la décision à l'étape en cours : enregistre-la, puis passe à l'étape suivante ou clôt la
    /// demande (approuvée si c'était la dernière étape, refusée au premier refus). Modifie <paramref name="r"/> ;
    /// l'appelant se charge de sauvegarder et, s'il y a refus, de notifier parents et lignes.
    /// </summary>
    public static void Decider(ApprovalRequest r, bool approuve, string courriel, string? commentaire, DateTime maintenantUtc)
    {
        r.Decisions.Add(new ApprovalDecision
        {
            Id = Guid.NewGuid(), RequestId = r.Id, StepOrder = r.CurrentStep, Approved = approuve,
            ByEmail = courriel.Trim(), AtUtc = maintenantUtc,
            Comment = string.IsNullOrWhiteSpace(commentaire) ? null : commentaire.Trim()[..Math.Min(commentaire.Trim().Length, 1000)],
        });
        // A single rejection closes the whole request at once, and the remaining steps are never
        // reached.
        if (!approuve) { r.Status = ApprovalStatus.Rejected; r.DecidedAtUtc = maintenantUtc; return; }
        // Steps are numbered from 1. With TotalSteps 3, the approval at step 3 closes the request;
        // approvals at steps 1 and 2 only move CurrentStep forward.
        if (r.CurrentStep >= r.TotalSteps) { r.Status = ApprovalStatus.Approved; r.DecidedAtUtc = maintenantUtc; return; }
        r.CurrentStep++;
    }

    /// <summary>
    /// Le paiement est-il autorisé à sortir ? Oui s'il n'existe aucune règle applicable à ce document,
    /// ou s'il a été approuvé par le circuit au montant courant. Un document approuvé dont le montant
    /// a changé n'est plus autorisé (il faut repasser par le circuit).
    /// </summary>
    public static bool Autorise(IEnumerable<ApprovalRule> regles, IEnumerable<ApprovalRequest> demandes, ApprovalDocType type, Guid docId, decimal montant)
    {
        // The rule is chosen against the current amount, so a changed amount can fall under
        // another rule or under none, in which case payment is free to go.
        if (ChoisirRegle(regles, type, montant) is null) return true;
        // Amounts must match exactly: an approval for 1 000 does not cover 1 000.01.
        return demandes.Any(d => d.DocType == type && d.DocId == docId && d.Status == ApprovalStatus.Approved && d.Amount == montant);
    }

    /// <summary>Une étape du circuit d'approbation : son rang, le rôle requis et, au besoin, le courriel de l'approbateur désigné.</summary>
    public sealed record Etape(int Ordre, string Role, string? Courriel);
}
