/*
 * Turns enum values into French display labels for Avalonia bindings, while the bound value itself
 * stays the English enum. Convert forwards the bound value and the binding parameter to the static
 * Libelle overloads. Those overloads build a "TypeName.MemberName" key and look it up in one
 * static table. When there is no entry, the value's own ToString text is shown instead. Only the
 * forward direction is supported; converting back throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;

namespace CyreNex.Client.App.Converters;

/// <summary>
/// Traduit la valeur brute des enums du domaine (anglais) en libellé français pour
/// l'affichage. La valeur réelle (sauvegardée en base de données, envoyée au backend)
/// reste l'énum anglaise — seul l'écran montre le français.
/// Stratégie combinée :
///   1. Dictionnaire explicite (source de vérité).
///   2. Sinon, la valeur brute (ToString) est affichée telle quelle.
/// </summary>
public sealed class EnumFrConverter : IValueConverter
{
    /// <summary>
    /// One shared instance serves every binding, since the converter keeps no per-instance state
    /// and reads only the static table.
    /// </summary>
    public static readonly EnumFrConverter Instance = new();

    /// <summary>
    /// Keys are the enum's simple type name, a dot and the member name, compared ordinally, so case
    /// must match exactly. The namespace is not part of the key, so two enums with the same simple
    /// name share entries. The table is only read after it is built. The same French text appears
    /// under several types, for example "Refusée" and "Annulée", so a label alone cannot identify
    /// the original value.
    /// </summary>
    private static readonly Dictionary<string, string> Libelles = new(StringComparer.Ordinal)
    {
        // VacationType
        ["VacationType.Vacation"] = "Vacances",
        ["VacationType.SickLeave"] = "Maladie",
        ["VacationType.Personal"]  = "Personnel",
        ["VacationType.Unpaid"]    = "Sans solde",
        ["VacationType.Other"]     = "Autre",

        // VacationStatus
        ["VacationStatus.Pending"]   = "En attente",
        ["VacationStatus.Approved"]  = "Approuvée",
        ["VacationStatus.Rejected"]  = "Refusée",
        ["VacationStatus.Cancelled"] = "Annulée",

        // QuoteStatus
        ["QuoteStatus.Draft"]              = "Brouillon",
        ["QuoteStatus.Sent"]               = "Envoyée",
        ["QuoteStatus.Accepted"]           = "Acceptée",
        ["QuoteStatus.Declined"]           = "Refusée",
        ["QuoteStatus.Expired"]            = "Expirée",
        ["QuoteStatus.ConvertedToInvoice"] = "Convertie en facture",

        // ProjectStatus
        ["ProjectStatus.Active"]    = "Actif",
        ["ProjectStatus.OnHold"]    = "En attente",
        ["ProjectStatus.Completed"] = "Terminé",
        ["ProjectStatus.Cancelled"] = "Annulé",

        // InvoiceStatus
        ["InvoiceStatus.Draft"]         = "Brouillon",
        ["InvoiceStatus.Sent"]          = "Envoyée",
        ["InvoiceStatus.PartiallyPaid"] = "Payée en partie",
        ["InvoiceStatus.Paid"]          = "Payée",
        ["InvoiceStatus.Overdue"]       = "En retard",
        ["InvoiceStatus.Cancelled"]     = "Annulée",

        // VendorBillStatus
        ["VendorBillStatus.Draft"]    = "Brouillon",
        ["VendorBillStatus.Pending"]  = "En attente",
        ["VendorBillStatus.Approved"] = "Approuvée",
        ["VendorBillStatus.Paid"]     = "Payée",
        ["VendorBillStatus.Disputed"] = "Contestée",

        // PaymentMethod
        ["PaymentMethod.Cash"]         = "Comptant",
        ["PaymentMethod.Cheque"]       = "Chèque",
        ["PaymentMethod.Etransfer"]    = "Virement Interac",
        ["PaymentMethod.BankTransfer"] = "Virement bancaire",
        ["PaymentMethod.CreditCard"]   = "Carte de crédit",
        ["PaymentMethod.DebitCard"]    = "Carte de débit",
        ["PaymentMethod.Other"]        = "Autre",

        // CreditNoteReason
        ["CreditNoteReason.Refund"]        = "Remboursement",
        ["CreditNoteReason.Discount"]      = "Rabais commercial",
        ["CreditNoteReason.GoodsReturned"] = "Marchandise retournée",
        ["CreditNoteReason.PricingError"]  = "Erreur de prix",
        ["CreditNoteReason.TaxAdjustment"] = "Ajustement de taxes",
        ["CreditNoteReason.Other"]         = "Autre",

        // VendorCreditReason
        ["VendorCreditReason.Refund"]        = "Remboursement",
        ["VendorCreditReason.Discount"]      = "Rabais",
        ["VendorCreditReason.GoodsReturned"] = "Marchandise retournée",
        ["VendorCreditReason.PricingError"]  = "Erreur de prix",
        ["VendorCreditReason.TaxAdjustment"] = "Ajustement de taxes",
        ["VendorCreditReason.Other"]         = "Autre",

        // BankTransactionType
        ["BankTransactionType.Deposit"]    = "Dépôt",
        ["BankTransactionType.Withdrawal"] = "Retrait",
        ["BankTransactionType.Transfer"]   = "Virement",
        ["BankTransactionType.Fee"]        = "Frais",
        ["BankTransactionType.Interest"]   = "Intérêts",
        ["BankTransactionType.Other"]      = "Autre",

        // AccountType
        ["AccountType.Asset"]     = "Actif",
        ["AccountType.Liability"] = "Passif",
        ["AccountType.Equity"]    = "Avoir",
        ["AccountType.Revenue"]   = "Revenu",
        ["AccountType.Expense"]   = "Dépense",

        // AccountSubType
        ["AccountSubType.CurrentAsset"]       = "Actif à court terme",
        ["AccountSubType.FixedAsset"]         = "Immobilisations",
        ["AccountSubType.OtherAsset"]         = "Autre actif",
        ["AccountSubType.CurrentLiability"]   = "Passif à court terme",
        ["AccountSubType.LongTermLiability"]  = "Passif à long terme",
        ["AccountSubType.Equity"]             = "Capitaux propres",
        ["AccountSubType.RetainedEarnings"]   = "Bénéfices non répartis",
        ["AccountSubType.OperatingRevenue"]   = "Produits d'exploitation",
        ["AccountSubType.OtherRevenue"]       = "Autres produits",
        ["AccountSubType.CostOfGoodsSold"]    = "Coût des marchandises vendues",
        ["AccountSubType.OperatingExpense"]   = "Charges d'exploitation",
        ["AccountSubType.OtherExpense"]       = "Autres charges",

        // RecurringFrequency / RecurringStatus
        ["RecurringFrequency.Weekly"]    = "Chaque semaine",
        ["RecurringFrequency.Biweekly"]  = "Aux deux semaines",
        ["RecurringFrequency.Monthly"]   = "Chaque mois",
        ["RecurringFrequency.Quarterly"] = "Chaque trimestre",
        ["RecurringFrequency.Yearly"]    = "Chaque année",
        ["RecurringStatus.Active"]       = "Actif",
        ["RecurringStatus.Paused"]       = "En pause",
        ["RecurringStatus.Ended"]        = "Terminé",

        // BankFeedStatus / BankFeedProvider
        ["BankFeedStatus.NotConnected"] = "Non connecté",
        ["BankFeedStatus.Connected"]    = "Connecté",
        ["BankFeedStatus.Error"]        = "Erreur",
        ["BankFeedStatus.Syncing"]      = "Synchronisation",
        ["BankFeedProvider.Manual"]     = "Manuel (CSV)",
        ["BankFeedProvider.Plaid"]      = "Plaid",
        ["BankFeedProvider.Flinks"]     = "Flinks",
        ["BankFeedProvider.MX"]         = "MX",
        ["BankFeedProvider.Yodlee"]     = "Yodlee",

        // LeadStatus (CRM)
        ["LeadStatus.New"]        = "Nouveau",
        ["LeadStatus.Contacted"]  = "Contacté",
        ["LeadStatus.Qualified"]  = "Qualifié",
        ["LeadStatus.Proposal"]   = "Proposition",
        ["LeadStatus.Won"]        = "Gagné",
        ["LeadStatus.Lost"]       = "Perdu",

        // SignatureStatus
        ["SignatureStatus.Pending"]   = "En attente",
        ["SignatureStatus.Sent"]      = "Envoyée",
        ["SignatureStatus.Signed"]    = "Signée",
        ["SignatureStatus.Declined"]  = "Refusée",
        ["SignatureStatus.Expired"]   = "Expirée",
        ["SignatureStatus.Viewed"]    = "Consultée",
        ["SignatureStatus.Cancelled"] = "Annulée",

        // SalonAppointmentStatus
        ["SalonAppointmentStatus.Scheduled"]  = "Prévu",
        ["SalonAppointmentStatus.Confirmed"]  = "Confirmé",
        ["SalonAppointmentStatus.InProgress"] = "En cours",
        ["SalonAppointmentStatus.Completed"]  = "Terminé",
        ["SalonAppointmentStatus.NoShow"]     = "Absent",
        ["SalonAppointmentStatus.Cancelled"]  = "Annulé",

        // ReviewRating (1-5 etoiles)
        ["ReviewRating.Unsatisfactory"]  = "1 - Insatisfaisant",
        ["ReviewRating.NeedsImprovement"] = "2 - À améliorer",
        ["ReviewRating.Meets"]           = "3 - Atteint les attentes",
        ["ReviewRating.Exceeds"]         = "4 - Dépasse les attentes",
        ["ReviewRating.Outstanding"]     = "5 - Excellent",

        // PurchaseOrderStatus
        ["PurchaseOrderStatus.Draft"]            = "Brouillon",
        ["PurchaseOrderStatus.Sent"]             = "Envoyé",
        ["PurchaseOrderStatus.PartiallyReceived"] = "Reçu en partie",
        ["PurchaseOrderStatus.Received"]         = "Reçu",
        ["PurchaseOrderStatus.Cancelled"]        = "Annulé",

        // WebhookEvent
        ["WebhookEvent.InvoiceCreated"]  = "Facture créée",
        ["WebhookEvent.InvoicePaid"]     = "Facture payée",
        ["WebhookEvent.CustomerCreated"] = "Client créé",
        ["WebhookEvent.ExpenseCreated"]  = "Dépense créée",
        ["WebhookEvent.LeadCreated"]     = "Lead créé",
        ["WebhookEvent.AnyChange"]       = "Tout événement",
    };

    /// <summary>
    /// Used for the forward direction of a binding. The binding parameter counts only when it is a
    /// string; any other parameter type becomes null and is ignored.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The parameter lets a value that arrives as plain text still be translated. It names the
        // enum that the text belongs to.
        return Libelle(value, parameter as string);
    }

    /// <summary>True si l'enum a un libellé FR connu dans le dictionnaire.</summary>
    public static bool EstConnu(System.Enum e) => Libelles.ContainsKey($"{e.GetType().Name}.{e.ToString()}");

    /// <summary>
    /// Handles values that reach the screen as strings rather than enums. For example, value "Paid"
    /// with nomEnum "InvoiceStatus" builds the key "InvoiceStatus.Paid" and returns "Payée".
    /// </summary>
    public static string Libelle(object? valeur, string? nomEnum)
    {
        // All three conditions must hold for this lookup. The value must be a string, the enum
        // name must be non-empty, and the combined key must exist.
        if (valeur is string s && !string.IsNullOrEmpty(nomEnum) && Libelles.TryGetValue($"{nomEnum}.{s}", out var l))
            return l;
        // Otherwise it falls back to the single-argument overload. For a string value this returns
        // the text unchanged, because a string is never an Enum.
        return Libelle(valeur);
    }

    /// <summary>
    /// Resolves a label without a type hint, so only real enum values can be translated. Strings
    /// and other objects come back as their ToString text.
    /// </summary>
    public static string Libelle(object? valeur)
    {
        // A null value shows as an empty string, so the bound control displays nothing rather than
        // failing.
        if (valeur is null) return "";
        // The key uses the runtime type's simple name and the member name produced by
        // interpolating the enum. For example, InvoiceStatus.Overdue gives "InvoiceStatus.Overdue"
        // and then "En retard". An undefined numeric value, or a flags combination, formats as
        // digits or a comma-separated list. Neither matches any key, so it falls through to the
        // raw text.
        if (valeur is Enum e)
        {
            // 1) Lookup explicite
            if (Libelles.TryGetValue($"{e.GetType().Name}.{e}", out var l))
                return l;
        }
        // This is the fallback for enum members missing from the table and for non-enum objects.
        // An unmapped member such as SomeType.Foo displays as "Foo". The null-coalescing guard
        // covers a ToString override that returns null.
        return valeur.ToString() ?? "";
    }
    /// <summary>
    /// Mapping back from French text is not supported, so this converter only fits one-way
    /// bindings. A binding that writes back through it gets a NotSupportedException.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
