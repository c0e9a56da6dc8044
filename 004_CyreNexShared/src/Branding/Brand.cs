namespace CyreNex.Shared.Branding;

/// <summary>
/// Constantes de marque CyreNex.
/// </summary>
public static class Brand
{
    /// <summary>
    /// Nom complet du produit visible dans les écrans publics.
    /// </summary>
    public const string Name = "CyreNex Accounting";

    /// <summary>
    /// Nom court utilisé dans les entêtes compactes.
    /// </summary>
    public const string ShortName = "CyreNex";

    /// <summary>
    /// Nom légal ou commercial du vendeur du produit.
    /// </summary>
    public const string Vendor = "CyreNex";

    /// <summary>
    /// Site public officiel.
    /// </summary>
    public const string Website = "https://ledgerapp.example";

    /// <summary>
    /// Courriel support public.
    /// </summary>
    public const string SupportEmail = "support@ledgerapp.example";

    /// <summary>
    /// Couleurs officielles CyreNex.
    /// </summary>
    public static class Colors
    {
        /// <summary>
        /// Each value is a "#RRGGBB" hex string. These are const, so their values are copied into
        /// every assembly that reads them. A colour change only reaches those callers after they
        /// are rebuilt.
        /// </summary>
        public const string Primary = "#0F2A47";
        public const string PrimaryDark = "#091A2D";
        public const string Accent = "#2E86DE";
        public const string AccentLight = "#5DADE2";
        public const string Success = "#27AE60";
        public const string Warning = "#E67E22";
        public const string Danger = "#C0392B";
        public const string Background = "#F4F6F8";
        public const string Surface = "#FFFFFF";
        public const string TextPrimary = "#1B2733";
        public const string TextSecondary = "#5A6675";
        public const string Border = "#D6DCE3";
    }
}
