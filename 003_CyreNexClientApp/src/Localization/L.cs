/*
 * Looks up French screen texts by key in a fixed table. T falls back either to the key itself or
 * to a default given by the caller, which is then stored in the table. Tf fills numbered
 * placeholders using fr-CA formatting. The dictionary is static and shared, so a default stored by
 * one call is returned to every later caller that uses the same key.
 */
using System.Globalization;

namespace CyreNex.Client.App.Localization;

/// <summary>Textes des écrans par clé (français) ; Tf met les valeurs dans les trous {0}, {1}…</summary>
public static class L
{
    /// <summary>
    /// Values with {0}, {1}… slots must be read through Tf. The arguments must reach the highest
    /// slot, or string.Format throws a FormatException.
    /// </summary>
    private static readonly Dictionary<string, string> Textes = new()
    {
        ["eCommerceSync"] = "Synchronisation",
        ["eCommerceSyncLancer"] = "Synchronisation manuelle",
        ["eCommerceMois"] = "commande(s) ce mois",
        ["eCommerceConnecterShopify"] = "Connexion de la boutique",
        ["EcomChampDomaine"] = "Domaine Shopify (ma-boutique.myshopify.com)",
        ["EcomChampUrlBoutique"] = "Adresse de la boutique (https://…)",
        ["EcomChampCledistributeur"] = "Clé publiable (pk_…)",
        ["EcomChampCleSecrete"] = "Clé secrète en lecture seule (sk_… ou rk_…)",
        ["EcomChampSecretWebhook"] = "Secret de signature du webhook (facultatif)",
        ["EcomChampEmplacement"] = "Identifiant de l'emplacement Square",
        ["MarketingJetonAbsent"] = "{0} : la session n'a pas de jeton, reconnectez-vous.",
        ["MarketingUrlApiNonTrouvee"] = "{0} : l'adresse du serveur est introuvable.",
        ["MarketingReponseServeur"] = "{0} : le serveur a répondu {1}.",
        ["MarketingHttpSession"] = "{0} : la session est refusée ({1}), reconnectez-vous.",
        ["MarketingErreurReseau"] = "{0} : serveur injoignable, réessayez dans un instant.",
        ["MarketingSauvegardeImpossible"] = "{0} : l'opération n'a pas pu aboutir.",
        ["MarketingSyncEchouee"] = "{0} en échec ({1} erreur(s)) : voyez le journal des synchros.",
        ["MarketingSyncTerminee"] = "{0} terminée : {1} commande(s) lue(s), {2} mise(s) à jour, {3} erreur(s).",
        ["MrkEcomBoutiqueConnecteeOk"] = "Boutique connectée : lancez une synchronisation pour importer ses commandes.",
        ["MrkEcomReconnecteOk"] = "Boutique reconnectée.",
        ["MrkEcomReconnecteDoublon"] = "Cette boutique est déjà connectée.",
        ["MrkEcomDomainInvalide"] = "Domaine refusé : indiquez l'adresse …myshopify.com de la boutique.",
        ["MrkEcomChampsInvalides"] = "Champs refusés : vérifiez l'adresse et les clés.",
        ["MrkEcomSyncDejaCours"] = "Une synchronisation de cette boutique est déjà en cours.",
    };

    /// <summary>Le texte de la clé ; la clé elle-même quand elle n'en a pas.</summary>
    public static string T(string cle) => Textes.TryGetValue(cle, out var t) ? t : cle;

    /// <summary>Le texte de la clé ; sans texte, <paramref name="parDefaut"/> devient le sien.</summary>
    public static string T(string cle, string parDefaut) => Textes.TryGetValue(cle, out var t) ? t : Textes[cle] = parDefaut;

    /// <summary>
    /// For example, Tf("MarketingReponseServeur", "Sync", 503) gives "Sync : le serveur a répondu
    /// 503." A missing key formats the key itself, which has no slots, so the values are dropped.
    /// </summary>
    public static string Tf(string cle, params object[] valeurs) => string.Format(CultureInfo.GetCultureInfo("fr-CA"), T(cle), valeurs);
}
