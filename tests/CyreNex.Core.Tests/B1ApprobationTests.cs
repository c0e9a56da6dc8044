using System.Text.Json;
using CyreNex.Tenant.Domain.Cloture;
using CyreNex.Tenant.Domain.Entities;
using Xunit;

namespace CyreNex.Core.Tests;

public class B1ApprobationTests
{
    static ApprovalRule Regle(string nom, decimal min) => new()
    {
        Name = nom, DocType = ApprovalDocType.VendorBill, MinAmount = min,
        Steps = { new() { StepOrder = 2, RequiredRole = " owner ", ApproverEmail = "patron@x.ca" }, new() { StepOrder = 1, RequiredRole = "Comptable" } },
    };

    static ApprovalRequest Demande(ApprovalRule r, int etape = 1) => new()
    {
        DocType = ApprovalDocType.VendorBill, DocId = Doc, Amount = 5000m, CreatedByEmail = "commis@x.ca",
        StepsJson = JsonSerializer.Serialize(B1Approbation.Etapes(r)), TotalSteps = 2, CurrentStep = etape,
        Decisions = etape > 1 ? new() { new() { Approved = true, ByEmail = "admin@x.ca" } } : new(),
    };

    static readonly Guid Doc = Guid.NewGuid();
    static readonly ApprovalRule Petite = Regle("Factures 1 000 $ et plus", 1000), Grosse = Regle("Factures 10 000 $ et plus", 10000);

    [Fact]
    public void Facture_approuvee_en_deux_etapes_puis_payable()
    {
        var regles = new[] { Grosse, Petite };
        // A 5 000 bill only meets the 1 000 threshold. At 15 000 both rules apply, and Grosse is
        // expected.
        Assert.Same(Petite, B1Approbation.ChoisirRegle(regles, ApprovalDocType.VendorBill, 5000m));
        Assert.Same(Grosse, B1Approbation.ChoisirRegle(regles, ApprovalDocType.VendorBill, 15000m));
        Assert.Null(B1Approbation.ValiderRegle(Petite));
        // Steps are expected sorted by StepOrder, with the role " owner " normalized to Owner and
        // the unknown role Comptable replaced by Admin.
        Assert.Equal(new[] { new B1Approbation.Etape(1, "Admin", null), new B1Approbation.Etape(2, "Owner", "patron@x.ca") }, B1Approbation.Etapes(Petite));

        var r = Demande(Petite);
        // An owner may decide the admin step.
        Assert.Equal((true, (string?)null), B1Approbation.PeutDecider(r, "admin@x.ca", new[] { "Owner" }));
        // The email is trimmed before it is recorded. A step-1 approval moves the request to step
        // 2, and it stays Pending.
        B1Approbation.Decider(r, true, " admin@x.ca ", null, DateTime.UtcNow);
        Assert.Equal((2, ApprovalStatus.Pending), (r.CurrentStep, r.Status));
        // Email and role are compared without regard to case.
        Assert.Equal((true, (string?)null), B1Approbation.PeutDecider(r, "PATRON@x.ca", new[] { "owner" }));
        // A request that is still pending does not authorize the document.
        Assert.False(B1Approbation.Autorise(regles, new[] { r }, ApprovalDocType.VendorBill, Doc, 5000m));
        B1Approbation.Decider(r, true, "patron@x.ca", "  ok  ", DateTime.UtcNow);

        Assert.Equal(ApprovalStatus.Approved, r.Status);
        Assert.Equal(new[] { "admin@x.ca", "patron@x.ca" }, r.Decisions.Select(d => d.ByEmail));
        // The comment is stored trimmed.
        Assert.Equal("ok", r.Decisions[1].Comment);
        Assert.True(B1Approbation.Autorise(regles, new[] { r }, ApprovalDocType.VendorBill, Doc, 5000m));
        // Authorization covers at most the approved amount. A bill under the smallest threshold,
        // 999 here, needs no approval at all.
        Assert.False(B1Approbation.Autorise(regles, new[] { r }, ApprovalDocType.VendorBill, Doc, 5000.01m));
        Assert.True(B1Approbation.Autorise(regles, new[] { r }, ApprovalDocType.VendorBill, Doc, 999m));
    }

    /// <summary>
    /// MaxAmount equal to MinAmount is refused. Range(3, 4) adds four steps to the existing two,
    /// six in all, which is over the limit of five.
    /// </summary>
    public static TheoryData<string, Action<ApprovalRule>> Regles => new()
    {
        { "Le nom de la règle est requis (120 caractères au plus).", r => r.Name = new string('x', 121) },
        { "Le seuil minimal ne peut pas être négatif.", r => r.MinAmount = -1 },
        { "Le seuil maximal doit être supérieur au seuil minimal.", r => r.MaxAmount = 1000 },
        { "Une règle compte de 1 à 5 étapes.", r => r.Steps.Clear() },
        { "Une règle compte de 1 à 5 étapes.", r => r.Steps.AddRange(Enumerable.Range(3, 4).Select(i => new ApprovalRuleStep { StepOrder = i })) },
        { "Type de document inconnu.", r => r.DocType = 0 },
        { "Un courriel d'approbateur n'est pas valide.", r => r.Steps[0].ApproverEmail = "patron x.ca" },
    };

    [Theory, MemberData(nameof(Regles))]
    public void Regle_invalide_refusee(string message, Action<ApprovalRule> gater)
    {
        var r = Regle("Factures", 1000);
        gater(r);
        Assert.Equal(message, B1Approbation.ValiderRegle(r));
    }

    [Theory]
    [InlineData(1, " COMMIS@x.ca", "Admin", "Vous ne pouvez pas approuver ce que vous avez vous-même créé ou demandé : un autre administrateur doit décider.")]
    [InlineData(1, "auteur@x.ca", "Admin", "Vous ne pouvez pas approuver ce que vous avez vous-même créé ou demandé : un autre administrateur doit décider.")]
    [InlineData(2, "Admin@x.ca", "Owner", "Vous avez déjà approuvé une étape de cette demande : une autre personne doit approuver l'étape suivante.")]
    [InlineData(1, "autre@x.ca", "Employe", "Cette étape est réservée à un administrateur.")]
    [InlineData(2, "autre@x.ca", "Admin", "Cette étape est réservée au propriétaire de l'entreprise.")]
    [InlineData(2, "autre@x.ca", "Owner", "Cette étape doit être décidée par patron@x.ca.")]
    [InlineData(3, "autre@x.ca", "Owner", "Étape d'approbation introuvable.")]
    public void Decision_refusee(int etape, string courriel, string role, string message)
    {
        Assert.Equal((false, message), B1Approbation.PeutDecider(Demande(Petite, etape), courriel, new[] { role }, "auteur@x.ca"));
    }

    [Fact]
    public void Un_refus_clot_la_demande_et_un_circuit_illisible_ne_decide_rien()
    {
        var r = Demande(Petite);
        B1Approbation.Decider(r, false, "admin@x.ca", "Montant erroné", new DateTime(2025, 3, 1));
        // A refusal ends the request at once: the status becomes Rejected, the step stays at 1,
        // and the decision date is recorded.
        Assert.Equal((ApprovalStatus.Rejected, 1, new DateTime(2025, 3, 1)), (r.Status, r.CurrentStep, r.DecidedAtUtc!.Value));
        Assert.Equal((false, "Cette demande est déjà décidée."), B1Approbation.PeutDecider(r, "patron@x.ca", new[] { "Owner" }));
        // Malformed JSON and the JSON literal null both read as no steps.
        Assert.Empty(B1Approbation.LireEtapes("{pas du json"));
        Assert.Empty(B1Approbation.LireEtapes("null"));
    }
}
