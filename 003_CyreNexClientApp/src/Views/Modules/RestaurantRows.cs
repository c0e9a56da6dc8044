/*
 * Read-only row objects that wrap a table or an order for data-bound lists. They turn entity
 * fields into French labels and into Can… flags that enable the matching buttons. Each property is
 * computed on read from the wrapped entity, with money and times formatted by RestaurantFr.
 * RestaurantOrderRow also groups the lines already sent to the kitchen into per-course entries,
 * carried as KitchenCourse records.
 */
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Table du plan de salle avec sa commande en cours, pour la ligne de la salle.</summary>
public sealed class TableRow(RestaurantTable table, RestaurantOrder? commande)
{
    public RestaurantTable Table { get; } = table;
    /// <summary>Commande ouverte sur la table, ou null.</summary>
    public RestaurantOrder? CurrentOrder { get; } = commande;

    public string Code => Table.Code;
    public string Zone => Table.Zone ?? "";
    public int Capacity => Table.Capacity;
    public bool IsActive => Table.IsActive;
    public bool IsOccupied => CurrentOrder is not null;
    /// <summary>
    /// The covers of the open order when there is one, otherwise the party size stored on the
    /// table; null when neither is set.
    /// </summary>
    public int? PartySize => CurrentOrder?.Covers ?? Table.PartySize;
    /// <summary>
    /// An order can start only on an active table with no open order whose status is Available or
    /// Seated. Seating requires Available, while freeing accepts any other status.
    /// </summary>
    public bool CanLaunchOrder => IsActive && !IsOccupied && Table.Status is TableStatus.Available or TableStatus.Seated;
    public bool CanSeat => IsActive && !IsOccupied && Table.Status == TableStatus.Available;
    public bool CanFree => IsActive && !IsOccupied && Table.Status != TableStatus.Available;

    /// <summary>
    /// An archived table shows « Archivée » whatever its status, and any status not listed here
    /// falls to « Nettoyage ».
    /// </summary>
    public string StatusDisplay => !IsActive ? "Archivée" : Table.Status switch
    {
        TableStatus.Available => "Libre",
        TableStatus.Seated => "Clients assis",
        TableStatus.Ordering => "Commande en cours",
        TableStatus.Served => "Servie",
        TableStatus.AwaitingPayment => "Attente de paiement",
        _ => "Nettoyage"
    };

    /// <summary>
    /// Empty when the table has no open order; otherwise the order number and its total in local
    /// currency format.
    /// </summary>
    public string CurrentOrderDisplay => CurrentOrder is { } c ? $"{c.OrderNumber} · {RestaurantFr.Money(c.Total)}" : "";
}

/// <summary>
/// Commande pour la liste des commandes et pour le ticket de la cuisine : chaque bouton montre
/// l'étape qui s'applique à son statut.
/// </summary>
public sealed class RestaurantOrderRow(RestaurantOrder commande)
{
    public RestaurantOrder Order { get; } = commande;
    /// <summary>
    /// An order stays active until it is Closed or Voided, and most of the buttons below require
    /// it.
    /// </summary>
    private bool Active => Order.Status is not (RestaurantOrderStatus.Closed or RestaurantOrderStatus.Voided);

    public string OrderNumber => Order.OrderNumber;
    /// <summary>
    /// An order without a table label is treated as a counter order.
    /// </summary>
    public string TableLabel => string.IsNullOrWhiteSpace(Order.TableLabel) ? "Comptoir" : Order.TableLabel!;
    public string TableName => TableLabel + " · " + Order.OrderNumber;
    public string ItemsSummary => Resume(Order.Items);
    public int Covers => Order.Covers;
    public string OpenedAtLabel => RestaurantFr.Heure(Order.OpenedAtUtc);
    public string SubtotalLabel => RestaurantFr.Money(Order.Subtotal);
    public string TaxLabel => RestaurantFr.Money(Order.TaxTotal);
    /// <summary>
    /// The paid amount appears only once the order is Closed.
    /// </summary>
    public string PaidLabel => Order.Status == RestaurantOrderStatus.Closed ? RestaurantFr.Money(Order.Total) : "";
    public string TotalLabel => RestaurantFr.Money(Order.Total);
    public string WaiterName => string.IsNullOrWhiteSpace(Order.ServerName) ? "" : "Serveur : " + Order.ServerName;
    public string Notes => Order.Notes ?? "";

    /// <summary>
    /// Any status not listed, Voided included, shows « Annulée ».
    /// </summary>
    public string StatusLabel => Order.Status switch
    {
        RestaurantOrderStatus.Open => "Ouverte",
        RestaurantOrderStatus.Sent => "En cuisine",
        RestaurantOrderStatus.Ready => "Prête",
        RestaurantOrderStatus.Served => "Servie",
        RestaurantOrderStatus.Closed => "Fermée",
        _ => "Annulée"
    };

    public bool CanOpen => Active;
    /// <summary>
    /// Sending is offered while at least one line has not gone to the kitchen, so a fully sent
    /// order disables it until a new line is added.
    /// </summary>
    public bool CanSendToKitchen => Active && Order.Items.Any(i => !i.SentToKitchen);
    /// <summary>
    /// The kitchen steps are strict: Ready only from Sent, and Serve only from Ready.
    /// </summary>
    public bool CanMarkReady => Order.Status == RestaurantOrderStatus.Sent;
    public bool CanServe => Order.Status == RestaurantOrderStatus.Ready;
    public bool CanBill => Active && Order.Items.Count > 0;
    public bool CanVoid => Active;
    public string BillButtonText => "💳 Encaisser " + RestaurantFr.Money(Order.Total);

    /// <summary>Depuis le premier envoi en cuisine, en minutes.</summary>
    public string ElapsedLabel => Order.Items.Where(i => i.SentAtUtc is not null).Select(i => i.SentAtUtc!.Value).DefaultIfEmpty().Min() is { Ticks: > 0 } envoi
        ? $"envoyée il y a {(int)(DateTime.UtcNow - envoi.ToUniversalTime()).TotalMinutes} min" : "";

    /// <summary>Lignes parties en cuisine, regroupées par cours (entrée, plat, dessert, boisson, puis les autres).</summary>
    public List<KitchenCourse> Courses => Order.Items.Where(i => i.SentToKitchen)
        .GroupBy(i => string.IsNullOrWhiteSpace(i.Course) ? "Sans cours" : i.Course!)
        .OrderBy(g => Array.IndexOf(OrdreCours, g.Key) is var n && n < 0 ? int.MaxValue : n)
        .Select(g => new KitchenCourse(g.Key, Resume(g)))
        .ToList();

    /// <summary>
    /// Course order used by Courses. A group whose name is not in this list, including « Sans cours
    /// », gets int.MaxValue and goes last, and such groups keep their first-appearance order
    /// because OrderBy is stable. For example, sent lines in Boisson, Sans cours and Entrée come
    /// out as Entrée, Boisson, Sans cours.
    /// </summary>
    private static readonly string[] OrdreCours = { "Entrée", "Plat", "Dessert", "Boisson" };

    /// <summary>
    /// Joins lines as quantity, a multiplication sign and the description, adding modifiers in
    /// parentheses. Quantity 2, Burger, sans oignons gives « 2× Burger (sans oignons) », and the
    /// 0.## format drops trailing zeros of the quantity.
    /// </summary>
    private static string Resume(IEnumerable<RestaurantOrderItem> items) => string.Join(", ", items.Select(i =>
        $"{i.Quantity:0.##}× {i.Description}" + (string.IsNullOrWhiteSpace(i.Modifiers) ? "" : $" ({i.Modifiers})")));
}

/// <summary>Un cours d'un ticket de cuisine et ses plats.</summary>
public sealed record KitchenCourse(string Name, string ItemsSummary);
