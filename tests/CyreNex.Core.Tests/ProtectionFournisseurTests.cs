/*
 * Tests ProtectionFournisseur, which guards changes to a vendor's bank coordinates. A proposed
 * change needs two distinct approvers, neither of them its proposer, and Blocage reports why an
 * EFT payment cannot go out. Fingerprints of the coordinates are computed with a key, matched
 * against keyed or legacy values, and migrated from the legacy form. The approval test changes one
 * VendorBankDetails across its calls, so the order of those calls matters.
 */
using CyreNex.Tenant.Domain.Entities;
using CyreNex.Tenant.Domain.Paiements;
using Xunit;
using static CyreNex.Tenant.Domain.Paiements.ProtectionFournisseur;

namespace CyreNex.Core.Tests;

public class ProtectionFournisseurTests
{
    /// <summary>
    /// A 16-byte key for keyed fingerprints; a 15-byte key is refused below.
    /// </summary>
    static readonly byte[] Cle = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();
    const string Hmac = "D2A11C12867A1BAF20FC7DB2D36043C9232FB11C7634506762C4A06044C263FF";
    const string Sha = "04FE83C598AD316DF7110F34C1D6508B7A67E91590F9D165A932B4EB0C440FE8";

    [Fact]
    public void Nouvelles_coordonnees_approuvees_par_deux_personnes_liberent_le_paiement()
    {
        // A current row with no status set counts as pending and blocks payment.
        var d = new VendorBankDetails { ProposedByEmail = "saisie@x.ca", IsCurrent = true };
        Assert.Equal("Changement de coordonnées bancaires en attente de double approbation : aucun paiement EFT tant qu'il n'est pas approuvé.", Blocage(new[] { d }));

        Assert.Null(RefusApprobation(d, "a1@x.ca"));
        // The first approval returns false, because the change stays pending until a second person
        // approves.
        Assert.False(Approuver(d, "a1@x.ca", DateTime.UtcNow));
        // Approvers are compared case-insensitively, so the same person in uppercase is refused.
        Assert.Equal("Vous avez déjà approuvé ces coordonnées : une deuxième personne est requise.", RefusApprobation(d, "A1@X.CA"));
        Assert.True(Approuver(d, "a2@x.ca", DateTime.UtcNow));

        // Both approvers are recorded in approval order and the row becomes Approved, which lifts
        // the block.
        Assert.Equal((BankChangeStatus.Approved, "a1@x.ca", "a2@x.ca"), (d.Status, d.Approver1Email, d.Approver2Email));
        Assert.Null(Blocage(new[] { d }));
    }

    /// <summary>
    /// A blank approver, a row no longer pending, and the proposer written in another case are each
    /// refused with their own message.
    /// </summary>
    [Theory]
    [InlineData(" ", BankChangeStatus.Pending, "Approbateur inconnu.")]
    [InlineData("a1@x.ca", BankChangeStatus.Rejected, "Ces coordonnées ne sont plus en attente.")]
    [InlineData("SAISIE@x.ca", BankChangeStatus.Pending, "La personne qui a saisi les nouvelles coordonnées ne peut pas les approuver.")]
    public void Approbation_refusee(string approbateur, BankChangeStatus statut, string message)
        => Assert.Equal(message, RefusApprobation(new VendorBankDetails { ProposedByEmail = "saisie@x.ca", Status = statut }, approbateur));

    /// <summary>
    /// An approved row that is not current and a current row that was rejected both leave no usable
    /// coordinates.
    /// </summary>
    [Fact]
    public void Sans_compte_approuve_courant_aucun_paiement()
        => Assert.Equal("Aucune coordonnée bancaire approuvée pour ce fournisseur.",
            Blocage(new[] { new VendorBankDetails { Status = BankChangeStatus.Approved }, new VendorBankDetails { Status = BankChangeStatus.Rejected, IsCurrent = true } }));

    [Fact]
    public void Empreintes_de_comparaison_et_migration_des_anciennes()
    {
        Assert.Equal(Hmac, Empreinte("815", "30001", "123-4567", Cle));
        // Spaces and dashes are ignored, so differently typed copies share a fingerprint. Moving a
        // digit across the institution/transit boundary changes it.
        Assert.Equal(Hmac, Empreinte(" 815", "30 001", "1234567", Cle));
        Assert.NotEqual(Hmac, Empreinte("81", "530001", "1234567", Cle));
        // The legacy fingerprint takes no key.
        Assert.Equal(Sha, EmpreinteHerite("815", "30001", "123 4567"));
        Assert.Throws<ArgumentException>(() => Empreinte("815", "30001", "1234567", new byte[15]));

        // Matching accepts lowercase hex and legacy fingerprints, yet still tells apart an account
        // that differs by one digit.
        Assert.True(EmpreinteCorrespond(Hmac.ToLowerInvariant(), "815", "30001", "1234567", Cle));
        Assert.True(EmpreinteCorrespond(Sha, "815", "30001", "1234567", Cle));
        Assert.False(EmpreinteCorrespond(Sha, "815", "30001", "1234568", Cle));
        Assert.False(EstHerite(Hmac, "815", "30001", "1234567", Cle));

        VendorBankDetails Ligne(string empreinte, string compte) =>
            new() { Fingerprint = empreinte, InstitutionEncrypted = "815", TransitEncrypted = "30001", AccountEncrypted = compte };
        var lignes = new[] { Ligne(Sha, "1234567"), Ligne(Hmac, "1234567"), Ligne(Sha, "illisible"), Ligne("court", "1234567") };
        // The decoder is applied to the stored fields. A legacy row is recomputed with the key; a
        // row already keyed and one holding an unrecognised value stay as they are. A row whose
        // decoding throws keeps its legacy value without stopping the run, so the count is 1.
        Assert.Equal(1, RecalculerHerites(lignes, s => s == "illisible" ? throw new FormatException() : s, Cle));
        Assert.Equal(new[] { Hmac, Hmac, Sha, "court" }, lignes.Select(l => l.Fingerprint));

        // Last4 keeps only digits and returns fewer than four when fewer exist.
        Assert.Equal("4567", Last4("123-4567"));
        Assert.Equal("12", Last4("1-2"));
    }
}
