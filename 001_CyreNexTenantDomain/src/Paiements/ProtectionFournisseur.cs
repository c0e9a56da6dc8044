using System.Security.Cryptography;
using System.Text;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Tenant.Domain.Paiements;

/// <summary>
/// Logique pure (sans I/O ni chiffrement) des coordonnées bancaires fournisseur :
/// empreintes de comparaison, double approbation et blocage de paiement.
/// </summary>
public static class ProtectionFournisseur
{
    /// <summary>Nombre d'approbations distinctes requises (les deux).</summary>
    public const int ApprobationsRequises = 2;

    /// <summary>Ne garde que les chiffres (numéro de compte).</summary>
    public static string Normaliser(string? s) =>
        new((s ?? "").Where(char.IsAsciiDigit).ToArray());

    /// <summary>
    /// The separator keeps the fields apart, so institution "12" with transit "3" does not hash the
    /// same as "1" with "23". Only digits survive, so spacing and dashes never change a
    /// fingerprint.
    /// </summary>
    private static string Canonique(string institution, string transit, string compte) =>
        $"{Normaliser(institution)}|{Normaliser(transit)}|{Normaliser(compte)}";

    /// <summary>Empreinte durable : HMAC-SHA256 sous clé secrète (16 octets min.).</summary>
    public static string Empreinte(string institution, string transit, string compte, byte[] cle)
    {
        // A key shorter than 16 bytes is refused rather than producing a weak fingerprint.
        if (cle is null || cle.Length < 16)
        {
            throw new ArgumentException("Clé d'empreinte absente ou trop courte.", nameof(cle));
        }
        using var hmac = new HMACSHA256(cle);
        var h = hmac.ComputeHash(Encoding.UTF8.GetBytes(Canonique(institution, transit, compte)));
        // The result is 64 uppercase hex characters, the same length as the older format.
        return Convert.ToHexString(h);
    }

    /// <summary>Ancien format SHA-256 non salé : conservé seulement pour rapprocher des saisies historiques.</summary>
    public static string EmpreinteHerite(string institution, string transit, string compte)
    {
        var h = SHA256.HashData(Encoding.UTF8.GetBytes(Canonique(institution, transit, compte)));
        return Convert.ToHexString(h);
    }

    /// <summary>Compare à temps constant, tout en acceptant les empreintes historiques.</summary>
    public static bool EmpreinteCorrespond(string enregistree, string institution, string transit, string compte, byte[] cle)
    {
        if (string.IsNullOrEmpty(enregistree))
        {
            return false;
        }
        // The stored value is uppercased because ToHexString emits uppercase, so a lowercase
        // stored hex still matches.
        var recue = Encoding.ASCII.GetBytes(enregistree.ToUpperInvariant());
        var actuelle = Encoding.ASCII.GetBytes(Empreinte(institution, transit, compte, cle));
        var herite = Encoding.ASCII.GetBytes(EmpreinteHerite(institution, transit, compte));
        // Both formats are always computed and compared, so accepting a legacy value takes no
        // separate path.
        return CryptographicOperations.FixedTimeEquals(recue, actuelle)
            || CryptographicOperations.FixedTimeEquals(recue, herite);
    }

    /// <summary>
    /// A value counts as legacy only if it does not match the keyed form, so rows already migrated
    /// are never counted twice.
    /// </summary>
    public static bool EstHerite(string enregistree, string institution, string transit, string compte, byte[] cle) =>
        !string.IsNullOrEmpty(enregistree)
        && !EgalesFixe(enregistree, Empreinte(institution, transit, compte, cle))
        && EgalesFixe(enregistree, EmpreinteHerite(institution, transit, compte));

    public static bool EgalesFixe(string? a, string? b)
    {
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
        {
            return false;
        }
        var ba = Encoding.ASCII.GetBytes(a.ToUpperInvariant());
        var bb = Encoding.ASCII.GetBytes(b.ToUpperInvariant());
        return CryptographicOperations.FixedTimeEquals(ba, bb);
    }

    /// <summary>
    /// Migre silencieusement les seules lignes encore dans l'ancien format après déchiffrement réussi.
    /// </summary>
    public static int RecalculerHerites(IEnumerable<VendorBankDetails> lignes, Func<string, string> dechiffrer, byte[] cle)
    {
        var migrees = 0;
        foreach (var d in lignes)
        {
            // Both formats are 64 hex characters, so this only skips missing or malformed
            // fingerprints. It does not tell the formats apart.
            if (d.Fingerprint is null || d.Fingerprint.Length != 64)
            {
                continue;
            }
            // A decryption or key failure on one row leaves that row untouched and moves on to the
            // next.
            try
            {
                var institution = dechiffrer(d.InstitutionEncrypted);
                var transit = dechiffrer(d.TransitEncrypted);
                var account = dechiffrer(d.AccountEncrypted);
                if (!EstHerite(d.Fingerprint, institution, transit, account, cle))
                {
                    continue;
                }
                // Rows are changed in place; persisting them is up to the caller.
                d.Fingerprint = Empreinte(institution, transit, account, cle);
                migrees++;
            }
            catch
            {
                // Une ligne illisible est laissée telle quelle.
            }
        }
        // The count covers only rows actually rewritten.
        return migrees;
    }

    /// <summary>Empreinte affichable : 4 derniers chiffres du compte.</summary>
    public static string Last4(string? compte)
    {
        var n = Normaliser(compte);
        // A number with four digits or fewer is returned whole.
        return n.Length <= 4 ? n : n[^4..];
    }

    /// <summary>
    /// Une approbation doit venir d'une personne DIFFÉRENTE de celle qui a
    /// saisi les coordonnées et des approbateurs précédents (séparation des
    /// tâches). Retourne le motif de refus, ou null si l'approbation est permise.
    /// </summary>
    public static string? RefusApprobation(VendorBankDetails d, string approbateur)
    {
        if (string.IsNullOrWhiteSpace(approbateur))
        {
            return "Approbateur inconnu.";
        }
        // The status is checked before identity, so a decided request always gives this reason.
        if (d.Status != BankChangeStatus.Pending)
        {
            return "Ces coordonnées ne sont plus en attente.";
        }
        // The comparison ignores case, so a different casing of the same address cannot count as a
        // second person.
        if (string.Equals(d.ProposedByEmail, approbateur, StringComparison.OrdinalIgnoreCase))
        {
            return "La personne qui a saisi les nouvelles coordonnées ne peut pas les approuver.";
        }
        if (string.Equals(d.Approver1Email, approbateur, StringComparison.OrdinalIgnoreCase)
            || string.Equals(d.Approver2Email, approbateur, StringComparison.OrdinalIgnoreCase))
        {
            return "Vous avez déjà approuvé ces coordonnées : une deuxième personne est requise.";
        }
        return null;
    }

    /// <summary>
    /// Ajoute une approbation. Retourne true si les coordonnées viennent
    /// d'atteindre le nombre requis.
    /// </summary>
    public static bool Approuver(VendorBankDetails d, string approbateur, DateTime maintenantUtc)
    {
        // This assumes RefusApprobation returned null. An empty first slot means this is the first
        // of the two approvals.
        if (d.Approver1Email is null)
        {
            d.Approver1Email = approbateur;
            d.Approver1AtUtc = maintenantUtc;
            return false;
        }
        d.Approver2Email = approbateur;
        d.Approver2AtUtc = maintenantUtc;
        d.Status = BankChangeStatus.Approved;
        d.DecidedAtUtc = maintenantUtc;
        return true;
    }

    /// <summary>
    /// Échec (message) si un paiement EFT ne peut partir pour ce fournisseur :
    /// changement en attente de double approbation ou aucun compte approuvé.
    /// </summary>
    public static string? Blocage(IEnumerable<VendorBankDetails> lignes)
    {
        // The input is materialised once so both checks read the same rows.
        var liste = lignes.ToList();
        // Any pending change blocks payment, even when an approved current account exists.
        if (liste.Any(x => x.Status == BankChangeStatus.Pending))
        {
            return "Changement de coordonnées bancaires en attente de double approbation : aucun paiement EFT tant qu'il n'est pas approuvé.";
        }
        if (!liste.Any(x => x.IsCurrent && x.Status == BankChangeStatus.Approved))
        {
            return "Aucune coordonnée bancaire approuvée pour ce fournisseur.";
        }
        return null;
    }
}
