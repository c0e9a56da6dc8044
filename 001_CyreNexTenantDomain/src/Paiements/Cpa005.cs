using System.Globalization;
using System.Text;

namespace CyreNex.Tenant.Domain.Paiements;

/// <summary>
/// Générateur de fichiers de paiements Cpa005 (format canadien, enregistrements fixes de 1464 caractères).
/// Référence : norme CPA 005.
/// </summary>
public static class Cpa005
{
    /// <summary>Lien vers la spécification normative utilisée pour ce générateur.</summary>
    public const string UrlSpecification = "https://www.payments.ca/sites/default/files/standard005eng.pdf";

    /// <summary>Longueur fixe d'un enregistrement Cpa005 (entête + 6 segments de 240).</summary>
    public const int LongueurEnregistrement = 1464;

    /// <summary>Longueur de l'entête d'un enregistrement payeur C/E : type + compteur + segment de contrôle.</summary>
    public const int LongueurEntete = 24;

    /// <summary>Longueur d'un segment de demande de paiement.</summary>
    public const int LongueurSegment = 240;

    /// <summary>Nombre maximal de segments par enregistrement payeur C/E.</summary>
    public const int SegmentsParEnregistrement = 6;

    /// <summary>Type d'opération pour un paiement de paie (CPA 005).</summary>
    public const int TypeTransactionPaie = 200;

    /// <summary>Type d'opération pour un paiement fournisseur (CPA 005).</summary>
    public const int TypeTransactionFournisseur = 460;

    /// <summary>Montant maximal représentable sur 10 positions (en centimes).</summary>
    public const long MontantMaxCentimes = 9_999_999_999;

    /// <summary>Normalise un texte au jeu de caractères CPA : majuscules, caractères ASCII imprimables, blanc sinon.</summary>
    public static string Alpha(string? s, int n)
    {
        var sb = new StringBuilder();
        var txt = s ?? "";
        // Décompose les accents (é en E + accent) pour conserver la lettre, et supprime ensuite tous les caractères non spacés.
        var normalise = txt.Normalize(NormalizationForm.FormD);
        for (var index = 0; index < normalise.Length; index++)
        {
            var c = normalise[index];
            // After FormD, "é" becomes "e" followed by a combining accent; dropping the accent
            // leaves "E" once uppercased.
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
            var u = char.ToUpperInvariant(c);
            // Anything outside the space-to-tilde range, such as a tab or "œ", becomes a space
            // instead of being removed, so the output keeps the same length.
            sb.Append(u is >= ' ' and <= '~' ? u : ' ');
        }
        var v = sb.ToString();
        // Text is always cut or padded to exactly n characters, so fields never shift; null gives
        // n spaces.
        return v.Length < n ? v.PadRight(n) : v[..n];
    }

    /// <summary>Valeur numérique zéro-remplie sur <paramref name="n"/> positions.</summary>
    public static string Num(long v, int n)
    {
        if (v < 0) throw new ArgumentOutOfRangeException(nameof(v), "Valeur négative.");
        var s = v.ToString(CultureInfo.InvariantCulture);
        // Values that don't fit raise an error instead of being cut, so an amount is never
        // silently shortened.
        if (s.Length > n) throw new ArgumentOutOfRangeException(nameof(v), $"La valeur {s} dépasse {n} positions.");
        return s.PadLeft(n, '0');
    }

    /// <summary>Date julienne CPA sur 6 positions : 0yyddd.</summary>
    public static string DateJulienne(DateTime d)
        => "0" + (d.Year % 100).ToString("00", CultureInfo.InvariantCulture) +
                 d.DayOfYear.ToString("000", CultureInfo.InvariantCulture);

    /// <summary>Interprète une date julienne CPA 0yyddd (yy = 2000 + yy). Converse de <see cref="DateJulienne"/>.</summary>
    public static bool TryDateJulienne(string s, out DateTime date)
    {
        date = default;
        if (s.Length != 6 || s[0] != '0' || !s.All(char.IsAsciiDigit)) return false;
        var yy = int.Parse(s.AsSpan(1, 2), CultureInfo.InvariantCulture);
        var ddd = int.Parse(s.AsSpan(3, 3), CultureInfo.InvariantCulture);
        var year = 2000 + yy;
        // A day number of 366 is accepted only in leap years, so 023366 is rejected while 024366
        // is valid.
        if (ddd < 1 || ddd > (DateTime.IsLeapYear(year) ? 366 : 365)) return false;
        date = new DateTime(year, 1, 1).AddDays(ddd - 1);
        return true;
    }

    /// <summary>Institution valide : 3 chiffres, autres que 000.</summary>
    public static bool InstitutionValide(string? s) => s is { Length: 3 } && s.All(char.IsAsciiDigit) && s != "000";

    /// <summary>Transit valide : 5 chiffres, autres que 00000.</summary>
    public static bool TransitValide(string? s) => s is { Length: 5 } && s.All(char.IsAsciiDigit) && s != "00000";

    /// <summary>
    /// Compte valide : au plus 12 caractères (chiffres, tirets ou espaces) dont au moins 5 chiffres.
    /// </summary>
    public static bool CompteValide(string? s)
        => !string.IsNullOrWhiteSpace(s)
           && s.Length <= 12
           && s.Count(char.IsAsciiDigit) >= 5
           && s.All(c => char.IsAsciiDigit(c) || c is ' ' or '-');

    /// <summary>Construit l'identification d'institution : indicateur « 0 » + institution + transit.</summary>
    public static string IdInstitution(string institution, string transit) => "0" + institution + transit;

    /// <summary>Retourne la liste des erreurs de coordonnées bancaires (institution 3 chiffres, transit 5 chiffres, compte 5-12 caractères).</summary>
    public static List<string> ErreursCoordonnees(string institution, string transit, string compte)
    {
        var err = new List<string>();
        if (!InstitutionValide(institution)) err.Add("Institution : 3 chiffres requis.");
        if (!TransitValide(transit)) err.Add("Transit : 5 chiffres requis.");
        if (!CompteValide(compte)) err.Add("Compte : 5 à 12 caractères (chiffres, tirets ou espaces), au moins 5 chiffres.");

        return err;
    }

    /// <summary>Construit le numéro de suivi de 22 positions (centre 4 + centre expéditeur 5 + création 4 + séquence 9), zéro-remplie à gauche.</summary>
    public static string NumeroSuivi(Expediteur x, long sequence)
        => x.CentreDestination[..4] + x.CentreExpediteur + Num(x.NumeroCreationFichier, 4) + Num(sequence, 9);

    /// <summary>Construit un segment de demande de paiement de 240 positions (type C/E ou D).</summary>
    /// <param name="type">'C' crédit, 'D' débit, 'E' reversal/error correction.</param>
    /// <param name="suiviOriginal">Numéro de suivi d'origine (reversal/D/error correction) ; vide sinon.</param>
    public static string Segment(Expediteur x, Paiement p, char type = 'C', string suiviOriginal = "")
    {
        var sb = new StringBuilder(LongueurSegment);
        sb.Append(Num((long)p.TypeTransaction, 3));
        sb.Append(Num(p.Centimes, 10));
        sb.Append(DateJulienne(p.DateFonds));
        sb.Append(IdInstitution(p.Institution, p.Transit));
        sb.Append(Alpha(p.Compte, 12));
        sb.Append(NumeroSuivi(x, p.NoSequence));
        // The original transaction type is filled only for 'E' segments; otherwise it is written
        // as 000.
        sb.Append(Num(type == 'E' ? (long)p.TypeTransaction : 0, 3)); // original transaction type
        sb.Append(Alpha(x.NomCourt, 15));
        sb.Append(Alpha(p.NomBeneficiaire, 30));
        sb.Append(Alpha(x.NomLong, 30));
        sb.Append(Alpha(x.IdUtilisateur, 10));
        sb.Append(Alpha(p.RefExpediteur, 19));
        // Written as is, without padding; ErreursEntree makes sure it is exactly 9 digits, which
        // keeps the segment at 240.
        sb.Append(x.IdInstitutionRetour);
        sb.Append(Alpha(x.CompteRetour, 12));
        sb.Append(Alpha("", 15)); // Reserved || Purpose || Encoding Constraint Indicator
        // For 'E', a shorter original trace number is zero-padded to 22 on the left; one longer
        // than 22 would make the segment too long.
        sb.Append(type == 'E' ? suiviOriginal.PadLeft(22, '0') : Alpha("", 22)); // Original Sundry Information
        sb.Append("  ");       // colonne réservée
        sb.Append(Num(0, 11)); // reference number (optionnel, 0)
        return sb.ToString();
    }

    /// <summary>Génère l'ensemble du fichier Cpa005 (A + Cn + Z). Lève une exception si les données sont invalides.</summary>
    public static Resultat Generer(Expediteur x, DateTime dateCreation, IReadOnlyList<Paiement> paiements, string saut = "\r\n")
    {
        var err = ErreursEntree(x, dateCreation, paiements);
        // The check runs before anything is built, so bad input never produces a partial file, and
        // all errors are reported together.
        if (err.Count > 0) throw new InvalidOperationException(string.Join(" ", err));

        var expediteur = Alpha(x.IdExpediteur, 10) + Num(x.NumeroCreationFichier, 4);
        var lignes = new List<string>
        {
            // Enregistrement A — entête
            Remplir("A" + Num(1, 9) + expediteur + DateJulienne(dateCreation) + x.CentreDestination + Alpha("", 20) + Alpha(x.Devise, 3))
        };
        long total = 0;
        long cpt = 1;

        // Payments are grouped six per C record, so 13 payments give three C records, with 6, 6
        // and 1 segments; the remainder is padded with spaces.
        for (var i = 0; i < paiements.Count; i += SegmentsParEnregistrement)
        {
            cpt++;
            // Each payer record's header is type, 9-digit counter and the same 14-character
            // control data as A, which ValiderFichier checks against A.
            var payeur = new StringBuilder("C" + Num(cpt, 9) + expediteur);
            foreach (var p in paiements.Skip(i).Take(SegmentsParEnregistrement))
            {
                payeur.Append(Segment(x, p));
                total += p.Centimes;
            }
            lignes.Add(Remplir(payeur.ToString()));
        }

        cpt++;
        // Only the credit total and count are filled; the debit and other slots stay zero because
        // this generator writes only C records.
        lignes.Add(Remplir("Z" + Num(cpt, 9) + expediteur + Num(0, 14) + Num(0, 8) + Num(total, 14) + Num(paiements.Count, 8) + Num(0, 14) + Num(0, 8) + Num(0, 14) + Num(0, 8)));

        // The content ends with a trailing separator; ValiderFichier drops the empty last entry
        // that this leaves behind.
        return new Resultat(string.Join(saut, lignes) + saut, lignes, paiements.Count, total);
    }

    private static string Remplir(string s)
        => s.Length <= LongueurEnregistrement ? s.PadRight(LongueurEnregistrement) : throw new InvalidOperationException("Enregistrement trop long.");

    /// <summary>Erreurs de validation des champs de sortie (par analogie avec <see cref="ErreursCoordonnees"/>, mais d'émission).</summary>
    public static List<string> ErreursEntree(Expediteur x, DateTime dateCreation, IReadOnlyList<Paiement> paiements)
    {
        var err = new List<string>();

        if (string.IsNullOrWhiteSpace(x.IdExpediteur) || x.IdExpediteur.Length > 10)
            err.Add("ID d'expéditeur : 1 à 10 caractères (fourni par la banque).");
        if (x.NumeroCreationFichier is < 1 or > 9999) err.Add("Numéro de création du fichier : 1 à 9999.");
        if (x.CentreDestination is not { Length: 5 } || !x.CentreDestination.All(char.IsAsciiDigit))
            err.Add("Centre de données de destination : 5 chiffres.");

        if (x.CentreExpediteur is not { Length: 5 } || !x.CentreExpediteur.All(char.IsAsciiDigit) || x.CentreExpediteur == "00000")
            err.Add("Centre de données de l'expéditeur : 5 chiffres supérieurs à zéro.");
        if (string.IsNullOrWhiteSpace(x.NomCourt)) err.Add("Nom court de l'expéditeur requis.");
        if (string.IsNullOrWhiteSpace(x.NomLong)) err.Add("Nom long de l'expéditeur requis.");

        if (x.IdInstitutionRetour is not { Length: 9 } || x.IdInstitutionRetour[0] != '0' || !x.IdInstitutionRetour.All(char.IsAsciiDigit))
            err.Add("Institution de retour : 9 chiffres commençant par 0.");
        if (x.Devise is not "CAD" and not "USD") err.Add("Devise : CAD ou USD.");

        if (paiements.Count == 0) err.Add("Aucun paiement.");

        var sequences = new HashSet<long>();
        for (var j = 0; j < paiements.Count; j++)
        {
            var p = paiements[j];
            var libelle = $"Paiement {j + 1}";
            if (p.Centimes is <= 0 or > MontantMaxCentimes)
                err.Add(libelle + " : montant hors limites (supérieur à zéro, 10 positions).");
            if (p.TypeTransaction is < 100 or > 999)
                err.Add(libelle + " : type de transaction à 3 chiffres.");

            foreach (var e in ErreursCoordonnees(p.Institution, p.Transit, p.Compte))
                err.Add(libelle + " : " + e);

            if (string.IsNullOrWhiteSpace(p.NomBeneficiaire)) err.Add(libelle + " : nom du bénéficiaire requis.");
            // The range 1..999,999,999 matches the 9 positions used for the sequence inside the
            // tracking number.
            if (p.NoSequence is <= 0 or > 999_999_999) err.Add(libelle + " : numéro de séquence invalide.");
            else if (!sequences.Add(p.NoSequence)) err.Add($"{libelle} : numéro de séquence en double ({p.NoSequence}).");
            const int fenetreFuturAdministratif = 14; // date d'échéance jusqu'à 14 jours après la création
            const int toleranceEcheancePasseeAdministrative = 30; // jusqu'à 30 jours avant la création
            // Only the date part is compared, so a funds date 14 days after creation at any hour
            // passes, while 15 days does not.
            var ecart = (p.DateFonds.Date - dateCreation.Date).TotalDays;
            if (ecart > fenetreFuturAdministratif) err.Add(libelle + " : date d'échéance au-delà de 14 jours après la création du fichier (rejet par la norme).");
            if (ecart < -toleranceEcheancePasseeAdministrative) err.Add(libelle + " : date d'échéance plus de 30 jours avant la création du fichier (rejet par la norme).");
        }

        return err;
    }

    /// <summary>
    /// Valide un fichier Cpa005 (A/C/D/E/Z) côté lecture : longueurs, compteurs, données de contrôle,
    /// segments et cohérence des totaux de crédits/débits avec l'enregistrement Z.
    /// Retourne une liste de défauts vide si le fichier est valide.
    /// </summary>
    public static List<string> ValiderFichier(string contenu)
    {
        var err = new List<string>();
        // Ramène les fins de ligne CRLF à \n ; on ne tolère que des fins \n ou \r\n.
        var lignes = contenu.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries);
        if (lignes.Length < 3) { err.Add("Fichier trop court (A, au moins un C, Z)."); return err; }

        for (var i = 0; i < lignes.Length; i++)
            if (lignes[i].Length != LongueurEnregistrement) err.Add($"Enregistrement {i + 1} : {lignes[i].Length} caractères au lieu de {LongueurEnregistrement}.");

        if (lignes[0][0] != 'A') err.Add("Le premier enregistrement doit être de type A.");
        if (lignes[^1][0] != 'Z') err.Add("Le dernier enregistrement doit être de type Z.");
        // Stops early because the parsing below relies on full-length records with A and Z at the
        // ends.
        if (err.Count > 0) return err;

        // A : compteur, numéro de création, date, centre et devise ; ses données de contrôle servent aux enregistrements suivants.
        var A = lignes[0];
        // Positions 10..23 hold the sender ID (10) plus the creation number (4), and every later
        // record must repeat them unchanged.
        var controleOrigine = A.Substring(10, 14);
        if (A.Substring(1, 9) != "000000001") err.Add("A : compteur d'enregistrements doit valoir 000000001.");
        var num = A.Substring(20, 4);
        if (!num.All(char.IsAsciiDigit) || num == "0000") err.Add("A : numéro de création invalide.");
        if (!TryDateJulienne(A.Substring(LongueurEntete, 6), out var creation)) err.Add("A : date de création invalide (0yyddd).");
        if (!A.Substring(30, 5).All(char.IsAsciiDigit)) err.Add("A : centre de destination invalide.");
        var dev = A.Substring(55, 3);
        if (dev != "CAD" && dev != "USD") err.Add("A : devise CAD ou USD.");

        long credits = 0, debits = 0; int nbCredits = 0, nbDebits = 0;
        var suivis = new HashSet<string>();
        // Rows between the first and last are checked as payer records; record i+1 must carry
        // counter i+1, since the A record holds counter 000000001.
        for (var i = 1; i < lignes.Length - 1; i++)
        {
            var L = lignes[i];
            if (L[0] is not ('C' or 'D' or 'E')) { err.Add($"Enregistrement {i + 1} : type {L[0]} non géré."); continue; }
            if (L.Substring(1, 9) != Num(i + 1, 9)) err.Add($"Enregistrement {i + 1} : compteur hors séquence.");
            if (L.Substring(10, 14) != controleOrigine) err.Add($"Enregistrement {i + 1} : données de contrôle d'origine différentes de l'enregistrement A.");
            // Un enregistrement C/D/E contient jusqu'à 6 segments ; un segment vide ne peut être suivi d'un segment utilisé.
            var viderAqui = false;
            for (var j = 0; j < SegmentsParEnregistrement; j++)
            {
                // Segment j starts at 24 + j*240, so the six segments fill exactly 1464
                // characters, for example segment 6 covers 1224 to 1463.
                var S = L.Substring(LongueurEntete + j * LongueurSegment, LongueurSegment);
                // A segment of only spaces counts as empty; every one that follows it must also be
                // empty.
                if (S.Trim().Length == 0)
                {
                    viderAqui = true;
                    continue;
                }

                var repere = $"Enregistrement {i + 1} segment {j + 1}";
                if (viderAqui) { err.Add($"{repere} : segment utilisé après un segment vide."); break; }
                // If parsing fails, centimes stays 0; adding it to the totals then changes nothing
                // and the failure is already reported.
                if (!long.TryParse(S.AsSpan(3, 10), System.Globalization.NumberStyles.None, CultureInfo.InvariantCulture, out var centimes) || centimes <= 0) err.Add($"{repere} : montant invalide.");
                // Hors débits, la date des fonds doit rester dans la fenêtre autorisée autour de la création.
                if (!TryDateJulienne(S.Substring(13, 6), out var echeance)) err.Add($"{repere} : date invalide (0yyddd).");
                else if (creation != default && L[0] != 'D')
                {
                    if ((echeance - creation).TotalDays > 14) err.Add($"{repere} : date de fonds au-delà de 14 jours.");
                    if ((creation - echeance).TotalDays > 30) err.Add($"{repere} : date de fonds plus de 30 jours avant la création.");
                }

                var inst = S.Substring(19, 9);
                if (inst[0] != '0' || !inst.All(char.IsAsciiDigit)) err.Add($"{repere} : identification d'institution invalide.");
                if (S.Substring(28, 12).Trim().Length == 0) err.Add($"{repere} : numéro de compte vide.");
                var suivi = S.Substring(40, 22);
                if (!suivi.All(char.IsAsciiDigit) || !suivis.Add(suivi)) err.Add($"{repere} : numéro de suivi invalide ou en double.");
                if (S.Substring(80, 30).Trim().Length == 0) err.Add($"{repere} : nom du bénéficiaire vide.");
                if (S.Substring(65, 15).Trim().Length == 0 || S.Substring(110, 30).Trim().Length == 0) err.Add($"{repere} : nom court ou long de l'expéditeur vide.");
                // E segments are checked but counted in neither total, because the Z record
                // compared here only holds credit and debit figures.
                if (L[0] == 'C') { credits += centimes; nbCredits++; } else if (L[0] == 'D') { debits += centimes; nbDebits++; }
            }
        }

        var Z = lignes[^1];
        // The Z counter must equal the total number of records, so a file with A, two C and Z
        // needs 000000004.
        if (Z.Substring(1, 9) != Num(lignes.Length, 9)) err.Add("Z : compteur hors séquence.");
        if (Z.Substring(10, 14) != controleOrigine) err.Add("Z : données de contrôle différentes de A.");
        // Z fields sit after the 24-character header: debits 24..37, debit count 38..45, credits
        // 46..59, credit count 60..67, matching the order Generer writes.
        if (Z.Substring(LongueurEntete, 14) != Num(debits, 14) || Z.Substring(38, 8) != Num(nbDebits, 8)) err.Add("Z : total ou nombre des débits ne correspond pas.");
        if (Z.Substring(46, 14) != Num(credits, 14) || Z.Substring(60, 8) != Num(nbCredits, 8)) err.Add("Z : total ou nombre des crédits ne correspond pas.");
        return err;
    }

    /// <summary>Expéditeur — identification de l'entreprise émettrice du fichier Cpa005.</summary>
    public sealed record Expediteur(
        string IdExpediteur,
        int NumeroCreationFichier,
        string CentreDestination,
        string CentreExpediteur,
        string NomCourt,
        string NomLong,
        string IdInstitutionRetour,
        string CompteRetour,
        string IdUtilisateur = "",
        string Devise = "CAD");

    /// <summary>Paiement — un segment Cpa005 (crédit/débit) pour un employé.</summary>
    public sealed record Paiement(
        int TypeTransaction,
        long Centimes,
        DateTime DateFonds,
        string Institution,
        string Transit,
        string Compte,
        string NomBeneficiaire,
        string RefExpediteur,
        long NoSequence);

    /// <summary>Résultat de génération : contenu brut CRLF et liste d'enregistrements.</summary>
    public sealed record Resultat(string Contenu, IReadOnlyList<string> Enregistrements, int NbPaiements, long TotalCentimes);
}
