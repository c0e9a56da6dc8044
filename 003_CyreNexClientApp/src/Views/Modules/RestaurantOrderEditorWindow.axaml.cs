using System;
using System.Collections.Generic;
using System.Globalization;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Ligne affichée dans la grille de commande. Enveloppe une <see cref="RestaurantOrderItem"/>
/// avec des libellés déjà formatés en français pour les liaisons Avalonia.
/// </summary>
public sealed class EditorLine
{
    /// <summary>Ligne de commande encapsulée.</summary>
    public RestaurantOrderItem Item { get; }

    /// <summary>Enveloppe une ligne de commande.</summary>
    public EditorLine(RestaurantOrderItem item)
        => Item = item;

    /// <summary>Description du produit.</summary>
    public string Description => Item.Description;

    /// <summary>Cours, ou « — » si non précisé.</summary>
    public string Course => string.IsNullOrWhiteSpace(Item.Course) ? "—" : Item.Course!;

    /// <summary>Quantité formatée à la française.</summary>
    public string QtyText => Item.Quantity.ToString("0.##", Fr);

    /// <summary>Prix unitaire formaté en français.</summary>
    public string PriceText => RestaurantFr.Money(Item.UnitPrice);

    /// <summary>Rabais de ligne formaté, vide s'il y en a aucun.</summary>
    public string DiscountText => Item.Discount > 0 ? "−" + RestaurantFr.Money(Item.Discount) : "";

    /// <summary>Montant de la ligne (prix × quantité moins rabais) formaté.</summary>
    public string AmountText => RestaurantFr.Money(decimal.Round(
        Item.UnitPrice * Item.Quantity - Item.Discount, 2, MidpointRounding.AwayFromZero));

    /// <summary>Indique si la ligne peut encore être retirée (pas encore envoyée en cuisine).</summary>
    public bool CanRemove => !Item.SentToKitchen;

    /// <summary>Infobulle du bouton de retrait.</summary>
    public string RemoveTip => Item.SentToKitchen
        ? "Déjà partie en cuisine : on ne la retire plus (annulez la commande ou ajoutez un rabais)."
        : "Retirer la ligne";

    /// <summary>Détail supplémentaire : modificateurs et moment d'envoi. Chaîne vide si rien à montrer.</summary>
    public string Detail
    {
        // Built anew on each read with nothing cached, so it follows the item's current values.
        get
        {
            var parts = new List<string>();
            // Whitespace-only modifiers are skipped, so they add no stray separator and don't make
            // HasDetail true.
            if (!string.IsNullOrWhiteSpace(Item.Modifiers))
                parts.Add(Item.Modifiers!);
            // The time shows only when the line is marked sent and a send time is set; a sent line
            // without a time shows no time part.
            if (Item.SentToKitchen && Item.SentAtUtc is { } sent)
                parts.Add("🍳 envoyée à " + RestaurantFr.Heure(sent));
            // An empty list joins to an empty string, which HasDetail treats as having no detail.
            // For example, modifiers plus a sent time give "modifiers  ·  🍳 envoyée à …".
            return string.Join("  ·  ", parts);
        }
    }

    /// <summary>Indique si la ligne a une ligne de détail à afficher.</summary>
    public bool HasDetail => Detail.Length > 0;

    /// <summary>
    /// The "0.##" format in fr-CA gives a decimal comma and drops trailing zeros: 1.5 shows as
    /// "1,5" and 2 as "2".
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");
}

/// <summary>Élément de choix de produit exposant un libellé « Nom — prix ».</summary>
internal sealed record ProductChoice(Product Product)
{
    /// <summary>Libellé affiché dans la liste déroulante.</summary>
    public override string ToString() => $"{Product.Name} — {RestaurantFr.Money(Product.SalePrice)}";
}

/// <summary>Élément de choix de table exposant un libellé et un indicateur de validité.</summary>
internal sealed record TableChoice(RestaurantTable? Table, string Label, bool Valid)
{
    /// <summary>Libellé affiché.</summary>
    public override string ToString() => Label;
}

/// <summary>Élément de choix de serveur exposant un libellé.</summary>
internal sealed record ServerChoice(Employee Employee, string Label)
{
    /// <summary>Libellé affiché.</summary>
    public override string ToString() => Label;
}
