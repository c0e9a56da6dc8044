/*
 * Covers the purchasing workflow in Approvisionnement. It validates a requisition and its
 * estimated total, checks the allowed status transitions, and records receipts against order lines
 * to derive the order status. It then runs a three-way match of invoice lines against ordered and
 * received quantities, which decides whether payment is blocked. Demande builds a valid two-line
 * requisition that each failure case alters in exactly one way.
 */
using CyreNex.Tenant.Domain.B4;
using CyreNex.Tenant.Domain.Entities;
using Xunit;
using static CyreNex.Tenant.Domain.B4.Approvisionnement;

namespace CyreNex.Core.Tests;

public class ApprovisionnementTests
{
    static PurchaseRequisition Demande() => new()
    {
        RequesterName = "Julie",
        Lines = { new() { Description = "Gants", Quantity = 3, EstimatedUnitCost = 12.335m }, new() { Description = "Casque", Quantity = 2, EstimatedUnitCost = 40 } },
    };

    [Fact]
    public void Demande_soumise_approuvee_convertie_puis_recue()
    {
        var d = Demande();
        Assert.Null(ValiderDemande(d));
        // 3 × 12.335 + 2 × 40 = 117.005, and the expected 117.01 shows the half cent rounds
        // upward.
        Assert.Equal(117.01m, TotalEstime(d));
        Assert.True(TransitionPermise(RequisitionStatus.Draft, RequisitionStatus.Submitted));
        Assert.True(TransitionPermise(RequisitionStatus.Submitted, RequisitionStatus.Rejected));
        Assert.True(TransitionPermise(RequisitionStatus.Approved, RequisitionStatus.Converted));
        // Steps cannot be skipped: Draft must pass through Submitted, and Submitted through
        // Approved, before reaching Converted.
        Assert.False(TransitionPermise(RequisitionStatus.Draft, RequisitionStatus.Approved));
        Assert.False(TransitionPermise(RequisitionStatus.Submitted, RequisitionStatus.Converted));

        var gants = new PurchaseOrderLine { Description = "Gants", Quantity = 10, QuantityReceived = 4 };
        var casque = new PurchaseOrderLine { Description = "Casque", Quantity = 5 };
        var section = new PurchaseOrderLine { Kind = DocLineKind.Section, Quantity = 1 };
        // Receiving 6 on top of 4 reaches exactly the 10 ordered, which is allowed. A zero line is
        // fine as long as another line carries a quantity.
        Assert.Null(ValiderReception(new[] { (gants, 6m), (casque, 0m) }));
        gants.QuantityReceived = 10;
        // Section lines are left out of the status, so with the casque line still at 0 the order
        // is only partly received.
        Assert.Equal(PurchaseOrderStatus.PartiallyReceived, StatutApresReception(new[] { gants, casque, section }));
        casque.QuantityReceived = 5;
        Assert.Equal(PurchaseOrderStatus.Received, StatutApresReception(new[] { gants, casque, section }));
        // An order with nothing receivable keeps the Sent status.
        Assert.Equal(PurchaseOrderStatus.Sent, StatutApresReception(new[] { section }));
    }

    public static TheoryData<string, Action<PurchaseRequisition>> Griefs => new()
    {
        { "Le nom du demandeur est requis.", d => d.RequesterName = " " },
        { "Ajoutez au moins une ligne à la demande d'achat.", d => d.Lines.Clear() },
        { "Une demande ne peut pas dépasser 200 lignes.", d => { for (var i = 0; i < 199; i++) d.Lines.Add(new() { Description = "x" }); } },
        { "Chaque ligne a besoin d'une description.", d => d.Lines.First().Description = "" },
        { "Une description ne peut pas dépasser 300 caractères.", d => d.Lines.First().Description = new string('x', 301) },
        { "La quantité d'une ligne doit être plus grande que zéro.", d => d.Lines.First().Quantity = 0 },
        { "Le coût estimé d'une ligne est invraisemblable.", d => d.Lines.First().EstimatedUnitCost = -1 },
        { "La justification ne peut pas dépasser 2 000 caractères.", d => d.Justification = new string('x', 2001) },
    };

    [Theory, MemberData(nameof(Griefs))]
    public void Demande_mal_formee_refusee(string message, Action<PurchaseRequisition> gater)
    {
        var d = Demande();
        gater(d);
        Assert.Equal(message, ValiderDemande(d));
    }

    [Theory]
    [InlineData(-1, "Une quantité reçue ne peut pas être négative.")]
    [InlineData(7, "« Gants » : reçu 11 pour 10 commandés. Refusez l'excédent ou corrigez le bon de commande.")]
    [InlineData(0, "Indiquez au moins une quantité reçue.")]
    public void Reception_refusee(int quantite, string message)
    {
        var l = new PurchaseOrderLine { Description = "Gants", Quantity = 10, QuantityReceived = 4 };
        Assert.Equal(message, ValiderReception(new[] { (l, (decimal)quantite) }));
    }

    static readonly Guid E = Guid.NewGuid(), M = Guid.NewGuid(), C = Guid.NewGuid();

    [Fact]
    public void Facture_conforme_au_bon_et_a_la_reception_libere_le_paiement()
    {
        var bc = new[] { new LigneCommande(E, 1, "Élingue 2t", 10, 25, 10), new LigneCommande(M, 2, "Manille", 5, 8, 5) };
        // Descriptions match despite differences in accent, case and a doubled space. A unit price
        // of 25.40 against 25 is still expected to give no variance.
        var r = Rapprocher(bc, new[] { new LigneFacture("elingue  2T", 10, 25.40m), new LigneFacture("Manille", 5, 8) }, 334m);

        Assert.Equal(MatchStatus.Matched, r.Statut);
        Assert.Equal(0m, r.EcartTotal);
        Assert.False(PaiementBloque(r.Statut));
        // repli par position quand les deux documents ont autant de lignes
        Assert.Empty(Rapprocher(bc[..1], new[] { new LigneFacture("Sling 2t", 10, 25) }, 250m).Ecarts);
    }

    [Fact]
    public void Ecarts_de_prix_de_quantite_et_ligne_non_commandee_bloquent_le_paiement()
    {
        var bc = new[] { new LigneCommande(E, 1, "Élingue 2t", 10, 25, 10), new LigneCommande(M, 2, "Manille", 5, 8, 3), new LigneCommande(C, 3, "Crochet", 2, 15, 2) };
        var facture = new[] { new LigneFacture("Élingue 2t", 10, 26), new LigneFacture("Manille", 5, 8), new LigneFacture("Crochet", 3, 15), new LigneFacture("Boulons", 4, 2.5m) };
        var r = Rapprocher(bc, facture, 355m);

        // The expected order of codes follows the order of the invoice lines.
        Assert.Equal(new[] { "PRIX", "QTE_SUP_RECUE", "QTE_SUP_COMMANDEE", "LIGNE_NON_COMMANDEE" }, r.Ecarts.Select(e => e.Code));
        // Élingue 10 × (26 − 25) = 10; Manille invoiced 5 but only 3 received, 2 × 8 = 16; Crochet
        // invoiced 3 for 2 ordered, 1 × 15 = 15; the unordered Boulons 4 × 2.5 = 10. These sum to
        // the 51 checked below.
        Assert.Equal(new[] { 10m, 16m, 15m, 10m }, r.Ecarts.Select(e => e.Montant));
        Assert.Equal(51m, r.EcartTotal);
        Assert.True(PaiementBloque(r.Statut));
    }

    /// <summary>
    /// With no invoice lines, the subtotal is compared with the received value, 20 × 25 = 500. A
    /// gap of 10 is expected to count as zero, while a gap of 11 is reported in full and turns the
    /// status to Variance.
    /// </summary>
    [Theory]
    [InlineData(510, 0)]
    [InlineData(511, 11)]
    public void Sans_lignes_de_facture_le_sous_total_est_compare_au_recu(int sousTotal, int ecart)
    {
        var r = Rapprocher(new[] { new LigneCommande(E, 1, "Élingue", 30, 25, 20) }, Array.Empty<LigneFacture>(), sousTotal);
        Assert.Equal(ecart, r.EcartTotal);
        Assert.Equal(ecart == 0 ? MatchStatus.Matched : MatchStatus.Variance, r.Statut);
    }
}
