/*
 * Tests the CPA-005 payment file produced and read by Cpa005. Generer builds fixed-width records
 * from a sender and a list of payments: an A header, C records holding payment segments, and a Z
 * trailer. ErreursEntree reports every input fault before generation, and ValiderFichier re-reads
 * a file to report structural and field errors. The tamper tests start from a valid seven-payment
 * file and overwrite one slice of one record.
 */
using CyreNex.Tenant.Domain.Paiements;
using Xunit;
using static CyreNex.Tenant.Domain.Paiements.Cpa005;

namespace CyreNex.Core.Tests;

public class Cpa005Tests
{
    static readonly DateTime Creation = new(2025, 3, 7);
    static readonly Expediteur X = new("ACME", 1, "86900", "12345", "ACME INC", "Acme Québec Inc.", "000112345", "1234567", "U1");
    /// <summary>
    /// Each payment amount is 10 000 + seq cents, so the seven payments total 70 028.
    /// </summary>
    static Paiement P(long seq, DateTime? fonds = null) =>
        new(TypeTransactionFournisseur, 10000 + seq, fonds ?? new(2025, 3, 10), "815", "30001", "123-4567", "Émilie Côté", "F-" + seq, seq);
    static Resultat Fichier() => Generer(X, Creation, Enumerable.Range(1, 7).Select(i => P(i)).ToList());

    [Fact]
    public void Fichier_de_sept_paiements_genere_puis_valide()
    {
        var r = Fichier();

        // Seven payments fill the first C record and spill one segment into a second, giving A,
        // two C records and Z.
        Assert.Equal((7, 70028L, 4), (r.NbPaiements, r.TotalCentimes, r.Enregistrements.Count));
        Assert.All(r.Enregistrements, e => Assert.Equal(LongueurEnregistrement, e.Length));
        // The creation date, 7 March 2025, is written in 0YYDDD form as 025066.
        Assert.StartsWith("A000000001ACME      000102506686900" + new string(' ', 20) + "CAD", r.Enregistrements[0]);
        // The slice holds type 460, amount 10 001, and funds date 025069 (day 69 of 2025, 10
        // March). Then come institution 0815 and transit 30001, and the account padded to 12. The
        // 22-character tracking number follows, then names uppercased without accents and padded
        // to 30.
        Assert.Equal("C000000002ACME      0001" + "460" + "0000010001" + "025069" + "081530001" + "123-4567    " + "8690123450001000000001" + "000" + "ACME INC       " + "EMILIE COTE".PadRight(30) + "ACME QUEBEC INC.".PadRight(30),
            r.Enregistrements[1][..164]);
        Assert.Equal("", r.Enregistrements[2][(24 + LongueurSegment)..].Trim());
        // After 22 zeros come the credit total of 70 028 on 14 digits and the count of 7 on 8
        // digits.
        Assert.StartsWith("Z000000004ACME      0001" + new string('0', 22) + "00000000070028" + "00000007", r.Enregistrements[3]);
        Assert.EndsWith("\r\n", r.Contenu);
        Assert.Empty(ValiderFichier(r.Contenu));
    }

    [Fact]
    public void Entrees_invalides_toutes_signalees_avant_generation()
    {
        // Every fault is listed, sender fields first, then payments in order. The last two
        // payments share sequence 5, so only the later one is flagged as a duplicate.
        var x = new Expediteur("", 0, "8690", "00000", " ", " ", "112345678", "", "", "EUR");
        var p = new[] { new Paiement(99, 0, Creation.AddDays(15), "000", "1234", "12", " ", "", 0), P(5, Creation.AddDays(-31)), P(5) };

        Assert.Equal(new[]
        {
            "ID d'expéditeur : 1 à 10 caractères (fourni par la banque).", "Numéro de création du fichier : 1 à 9999.",
            "Centre de données de destination : 5 chiffres.", "Centre de données de l'expéditeur : 5 chiffres supérieurs à zéro.",
            "Nom court de l'expéditeur requis.", "Nom long de l'expéditeur requis.", "Institution de retour : 9 chiffres commençant par 0.", "Devise : CAD ou USD.",
            "Paiement 1 : montant hors limites (supérieur à zéro, 10 positions).", "Paiement 1 : type de transaction à 3 chiffres.",
            "Paiement 1 : Institution : 3 chiffres requis.", "Paiement 1 : Transit : 5 chiffres requis.",
            "Paiement 1 : Compte : 5 à 12 caractères (chiffres, tirets ou espaces), au moins 5 chiffres.", "Paiement 1 : nom du bénéficiaire requis.",
            "Paiement 1 : numéro de séquence invalide.", "Paiement 1 : date d'échéance au-delà de 14 jours après la création du fichier (rejet par la norme).",
            "Paiement 2 : date d'échéance plus de 30 jours avant la création du fichier (rejet par la norme).",
            "Paiement 3 : numéro de séquence en double (5).",
        }, ErreursEntree(x, Creation, p));
        Assert.Equal("Aucun paiement.", Assert.Throws<InvalidOperationException>(() => Generer(X, Creation, Array.Empty<Paiement>())).Message);
    }

    /// <summary>
    /// Offsets follow the layout checked above: 27 amount, 37 funds date, 43 institution, 52
    /// account, 104 name. 304 is 64 + 240, the tracking field of segment 2, here given the same
    /// value as segment 1. Day 200 of 2025 is past the 14-day limit, and day 300 of 2024 is more
    /// than 30 days before creation.
    /// </summary>
    [Theory]
    [InlineData(0, 0, "B", "Le premier enregistrement doit être de type A.")]
    [InlineData(3, 0, "Y", "Le dernier enregistrement doit être de type Z.")]
    [InlineData(0, 55, "EUR", "A : devise CAD ou USD.")]
    [InlineData(1, 0, "X", "Enregistrement 2 : type X non géré.")]
    [InlineData(1, 1, "000000009", "Enregistrement 2 : compteur hors séquence.")]
    [InlineData(1, 10, "X", "Enregistrement 2 : données de contrôle d'origine différentes de l'enregistrement A.")]
    [InlineData(1, 27, "0000000000", "Enregistrement 2 segment 1 : montant invalide.")]
    [InlineData(1, 37, "025200", "Enregistrement 2 segment 1 : date de fonds au-delà de 14 jours.")]
    [InlineData(1, 37, "024300", "Enregistrement 2 segment 1 : date de fonds plus de 30 jours avant la création.")]
    [InlineData(1, 43, "1", "Enregistrement 2 segment 1 : identification d'institution invalide.")]
    [InlineData(1, 52, "            ", "Enregistrement 2 segment 1 : numéro de compte vide.")]
    [InlineData(1, 104, "                              ", "Enregistrement 2 segment 1 : nom du bénéficiaire vide.")]
    [InlineData(1, 304, "8690123450001000000001", "Enregistrement 2 segment 2 : numéro de suivi invalide ou en double.")]
    [InlineData(3, 1, "000000005", "Z : compteur hors séquence.")]
    [InlineData(3, 46, "9", "Z : total ou nombre des crédits ne correspond pas.")]
    public void Fichier_altere_refuse(int ligne, int position, string texte, string defaut)
    {
        var l = Fichier().Enregistrements.ToArray();
        // This overwrites texte.Length characters at position, keeping the record length
        // unchanged. The records are then joined with a bare line feed rather than CR LF.
        l[ligne] = l[ligne][..position] + texte + l[ligne][(position + texte.Length)..];
        Assert.Contains(defaut, ValiderFichier(string.Join("\n", l)));
    }

    [Fact]
    public void Fichier_court_longueur_fausse_ou_segment_apres_un_vide()
    {
        var l = Fichier().Enregistrements.ToArray();
        Assert.Equal(new[] { "Fichier trop court (A, au moins un C, Z)." }, ValiderFichier(l[0] + "\r\n" + l[3]));
        // Dropping one character gives 1463, against the required 1464.
        Assert.Equal(new[] { "Enregistrement 2 : 1463 caractères au lieu de 1464." }, ValiderFichier(string.Join("\r\n", l[0], l[1][..^1], l[2], l[3])));
        // Blanks segment 1 while segment 2 still holds a payment.
        l[1] = l[1][..24] + new string(' ', LongueurSegment) + l[1][(24 + LongueurSegment)..];
        Assert.Contains("Enregistrement 2 segment 2 : segment utilisé après un segment vide.", ValiderFichier(string.Join("\r\n", l)));
    }

    [Fact]
    public void Formats_date_julienne_numerique_et_alpha()
    {
        // Julian dates read as 0YYDDD: day 366 exists in 2024 but not in 2023, and a leading digit
        // other than 0 is refused.
        Assert.True(TryDateJulienne("024366", out var d));
        Assert.Equal(new DateTime(2024, 12, 31), d);
        Assert.False(TryDateJulienne("023366", out _));
        Assert.False(TryDateJulienne("123001", out _));
        // Num throws when the value needs more digits than the width, or when it is negative.
        Assert.Throws<ArgumentOutOfRangeException>(() => Num(12345, 4));
        Assert.Throws<ArgumentOutOfRangeException>(() => Num(-1, 4));
        // Alpha uppercases the text, removes accents, turns the tab and œ into spaces, and pads to
        // the width. Null gives blanks.
        Assert.Equal("COTE  ", Alpha("Côté\tœ", 6));
        Assert.Equal("   ", Alpha(null, 3));
    }
}
