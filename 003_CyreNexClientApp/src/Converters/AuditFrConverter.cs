/*
 * Turns audit-log values into French display text for Avalonia bindings: action names, entity type
 * names, and descriptions made of an action and an entity. Two case-sensitive lookup tables back
 * three static helpers, and Convert picks one of them from the binding's converter parameter. Text
 * that is not found comes back unchanged, and null becomes an empty string. Only one-way
 * conversion is supported.
 */
using System;
using System.Collections.Generic;
using Avalonia.Data.Converters;

namespace CyreNex.Client.App.Converters;

/// <summary>
/// Traduit en français l'affichage du Journal d'audit : le nom technique de l'entité
/// (« Invoice ») devient « Facture », l'action (« Create ») devient « Création », et dans la
/// description les deux — « Create Invoice » devient « Création : Facture ».
/// Toute valeur ou tout format inconnu reste affiché tel quel (jamais d'exception en XAML).
/// </summary>
public sealed class AuditFrConverter : IValueConverter
{
    /// <summary>
    /// Shared instance for use from XAML; the converter keeps no per-instance state, so one object
    /// serves every binding.
    /// </summary>
    public static readonly AuditFrConverter Instance = new();

    /// <summary>
    /// The ordinal comparer makes lookups case-sensitive, so "create" is not translated and is
    /// shown as it came.
    /// </summary>
    private static readonly Dictionary<string, string> Actions = new(StringComparer.Ordinal)
    {
        ["Create"] = "Création",
        ["Update"] = "Modification",
        ["Delete"] = "Suppression"
    };

    /// <summary>
    /// Keys are single words, because Description looks up everything after the first space here;
    /// an entity name containing a space could never match. Indexer initializers assign, so a
    /// repeated key would silently replace the earlier label.
    /// </summary>
    private static readonly Dictionary<string, string> Entites = new(StringComparer.Ordinal)
    {
        ["Invoice"] = "Facture",
        ["InvoiceLine"] = "Ligne de facture",
        ["InvoicePayment"] = "Paiement de facture",
        ["CreditNote"] = "Note de crédit",
        ["Customer"] = "Client",
        ["Vendor"] = "Fournisseur",
        ["VendorBill"] = "Facture fournisseur",
        ["Quote"] = "Soumission",
        ["QuoteLine"] = "Ligne de soumission",
        ["PurchaseOrder"] = "Bon de commande",
        ["PurchaseOrderLine"] = "Ligne de bon de commande",
        ["Product"] = "Produit",
        ["Expense"] = "Dépense",
        ["JournalEntry"] = "Écriture comptable",
        ["JournalLine"] = "Ligne d'écriture",
        ["BankTransaction"] = "Transaction bancaire",
        ["BankTransaction2"] = "Transaction bancaire (connexion)",
        ["BankAccount"] = "Compte bancaire",
        ["BankAccount2"] = "Compte bancaire (connexion)",
        ["BankConnection"] = "Connexion bancaire",
        ["BankFeed"] = "Flux bancaire",
        ["TransactionRule"] = "Règle bancaire",
        ["Employee"] = "Employé",
        ["PayrollEmployee"] = "Employé (paie)",
        ["PayPeriod"] = "Période de paie",
        ["PayrollStub"] = "Bulletin de paie",
        ["PayrollSettings"] = "Réglages de paie",
        ["TimeEntry"] = "Entrée de temps",
        ["Project"] = "Projet",
        ["PortalToken"] = "Lien du portail client",
        ["SmsConfig"] = "Configuration SMS",
        ["SmsTemplate"] = "Modèle SMS",
        ["CompanyProfile"] = "Profil de l'entreprise",
        ["EmailBranding"] = "Charte courriel",
        ["RecurringInvoiceTemplate"] = "Facture récurrente",
        ["AuditLog"] = "Journal d'audit",
        ["AnomalyAlert"] = "Alerte d'anomalie",
        ["ReceiptOcr"] = "Reçu numérisé",
        ["SalonAppointment"] = "Rendez-vous (salon)",
        ["SalonService"] = "Service (salon)",
        ["SalonClientNote"] = "Note de cliente (salon)",
        ["DaycareAttendance"] = "Présence (garderie)",
        ["DaycareChild"] = "Enfant (garderie)",
        ["MedicalPatient"] = "Patient",
        ["MedicalVisit"] = "Visite médicale",
        ["MedicalVisitAct"] = "Acte médical",
        ["MedicalActCode"] = "Code d'acte",
        ["RestaurantOrder"] = "Commande (restaurant)",
        ["RestaurantOrderItem"] = "Article de commande",
        ["RestaurantTable"] = "Table (restaurant)",
        ["BodyShopEstimate"] = "Estimation (carrosserie)",
        ["EstimateLine"] = "Ligne d'estimation",
        ["BodyOperationTime"] = "Temps d'opération (carrosserie)",
        ["BodyShopSettings"] = "Réglages carrosserie",
        ["CashFlowForecastPoint"] = "Point de prévision de trésorerie",
        ["MarketplaceApp"] = "Application du marché",
        ["StripeWebhookConfig"] = "Webhook Stripe",
        ["Account"] = "Compte du plan comptable",
        ["BudgetLine"] = "Ligne de budget",
        ["Budget"] = "Budget",
        ["FixedAsset"] = "Immobilisation",
        ["TaxCode"] = "Code de taxe",
        ["TaxFiling"] = "Déclaration de taxes",
        ["MigrationImportJob"] = "Import de données",
        ["BackupRecord"] = "Sauvegarde",
        ["User"] = "Utilisateur",
        ["ManufacturingOrder"] = "Ordre de fabrication",
        ["AiAutomationConfig"] = "Réglages de l'IA"
    };

    /// <summary>Action en français ; valeur inconnue retournée telle quelle.</summary>
    public static string Action(string? value) =>
        value is not null && Actions.TryGetValue(value, out string? fr) ? fr : value ?? "";

    /// <summary>Entité en français ; valeur inconnue retournée telle quelle.</summary>
    public static string Entite(string? value) =>
        value is not null && Entites.TryGetValue(value, out string? fr) ? fr : value ?? "";

    /// <summary>
    /// Description « Action Entite » entièrement traduite ; tout format inattendu reste affiché tel quel.
    /// </summary>
    public static string Description(string? d)
    {
        // Null and empty both give "", consistent with how Action and Entite handle null.
        if (string.IsNullOrEmpty(d))
            return "";
        // Only the first space splits the text, e.g. "Create Invoice" gives sep 6, then "Create"
        // and "Invoice", which produce "Création : Facture".
        int sep = d.IndexOf(' ');
        // sep > 0 rejects both a missing space (-1) and a leading space (0). Both halves must be
        // known, so "Create Widget" is not half-translated; it falls through unchanged.
        if (sep > 0
            && Actions.TryGetValue(d[..sep], out string? action)
            && Entites.TryGetValue(d[(sep + 1)..], out string? entite))
            return action + " : " + entite;
        // Any unexpected shape, such as "Create Invoice extra", is returned verbatim.
        return d;
    }

    /// <summary>
    /// The parameter must be exactly "action", "entite" or "description" (case-sensitive). With a
    /// missing or other parameter, the value's ToString is shown. With one of these parameters, a
    /// non-string value becomes null through the cast and displays as "".
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) =>
        (parameter as string) switch
        {
            "action" => Action(value as string),
            "entite" => Entite(value as string),
            "description" => Description(value as string),
            _ => value?.ToString() ?? ""
        };

    /// <summary>
    /// Only one-way use is supported. A binding that writes a value back to its source gets
    /// NotSupportedException.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) =>
        throw new NotSupportedException();
}
