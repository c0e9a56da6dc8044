/*
 * Wraps manufacturing orders and MRP proposals in read-only row objects that turn domain values
 * into display text, status colours and button-enable flags for a view. MfgOrderRow derives each
 * value from the wrapped order's status, quantities and dates on every read. MrpProposalRow does
 * the same from the string status and type codes of a proposal DTO. Both rows build a pale
 * background from their status colour at 15% opacity.
 */
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public sealed class MfgOrderRow
{
    public ManufacturingOrder Order { get; }

    public MfgOrderRow(ManufacturingOrder o)
    {
        Order = o;
    }

    public string Number => Order.Number;
    public string ProductText => Order.Product?.Name ?? "—";
    public string PlannedText => Order.QuantityToProduce.ToString("0.##");
    /// <summary>
    /// The produced quantity is shown only once the order is Completed, so an order with 12.5
    /// produced that is still InProgress displays "—".
    /// </summary>
    public string ProducedText => Order.Status == WorkOrderStatus.Completed
        ? Order.QuantityProduced.ToString("0.##")
        : "—";
    public string StatusFr => ManufacturingMrpView.StatusFr(Order.Status);

    /// <summary>
    /// These brushes are created once and shared by all rows, and any unlisted status falls back to
    /// DraftBrush.
    /// </summary>
    private static readonly IBrush DraftBrush      = new SolidColorBrush(Color.Parse("#7F8C8D"));
    private static readonly IBrush ConfirmedBrush  = new SolidColorBrush(Color.Parse("#2980B9"));
    private static readonly IBrush InProgressBrush = new SolidColorBrush(Color.Parse("#E67E22"));
    private static readonly IBrush CompletedBrush  = new SolidColorBrush(Color.Parse("#27AE60"));
    private static readonly IBrush CancelledBrush  = new SolidColorBrush(Color.Parse("#C0392B"));

    public IBrush StatusBrush => Order.Status switch
    {
        WorkOrderStatus.Draft      => DraftBrush,
        WorkOrderStatus.Confirmed  => ConfirmedBrush,
        WorkOrderStatus.InProgress => InProgressBrush,
        WorkOrderStatus.Completed  => CompletedBrush,
        WorkOrderStatus.Cancelled  => CancelledBrush,
        _                          => DraftBrush
    };

    /// <summary>
    /// The scheduled date is formatted as stored, while the actual start and end times are
    /// converted to local time first.
    /// </summary>
    public string ScheduledText => Order.ScheduledStartUtc?.ToString("yyyy-MM-dd") ?? "—";

    public string StartedText => Order.ActualStartUtc?.ToLocalTime().ToString("yyyy-MM-dd HH:mm") ?? "—";
    public string EndedText => Order.ActualEndUtc?.ToLocalTime().ToString("yyyy-MM-dd HH:mm") ?? "—";

    public bool CanStart => Order.Status is WorkOrderStatus.Draft or WorkOrderStatus.Confirmed;
    public bool CanComplete => Order.Status == WorkOrderStatus.InProgress;
    /// <summary>
    /// Cancel is allowed for Draft, Confirmed and InProgress, and for any other status that is
    /// neither Completed nor Cancelled.
    /// </summary>
    public bool CanCancel => Order.Status is not (WorkOrderStatus.Completed or WorkOrderStatus.Cancelled);
    public bool CanConfirm => Order.Status == WorkOrderStatus.Draft;
    /// <summary>
    /// The cast holds because StatusBrush always returns one of the SolidColorBrush fields above,
    /// and each read creates a new brush.
    /// </summary>
    public IBrush StatusBackground => new SolidColorBrush(((ISolidColorBrush)StatusBrush).Color, 0.15);
    public string CancelTooltip => Order.Status == WorkOrderStatus.InProgress
        ? "Annuler l'ordre en cours : rien n'entre en stock et les composants n'en sortent pas."
        : "Annuler l'ordre de fabrication.";
}

public sealed class MrpProposalRow
{
    public MrpProposalDto Proposal { get; }

    public MrpProposalRow(MrpProposalDto p)
    {
        Proposal = p;
    }

    public string ProductText => string.IsNullOrWhiteSpace(Proposal.Sku)
        ? Proposal.ProductName
        : $"{Proposal.Sku} — {Proposal.ProductName}";
    /// <summary>
    /// A shortage of 3.456 with unit "kg" reads "3.46 kg", and a blank unit adds no trailing space.
    /// </summary>
    public string ShortageText => $"{Proposal.ShortageQuantity:0.##}{(string.IsNullOrWhiteSpace(Proposal.Unit) ? "" : " " + Proposal.Unit)}";
    /// <summary>
    /// Any type other than "produce" is shown as a purchase.
    /// </summary>
    public string TypeText => Proposal.ProposalType == "produce" ? "Fabriquer" : "Acheter";
    public string StatusText => Proposal.Status switch
    {
        "pending" => "À traiter",
        "converted" or "done" => "Traitée",
        "cancelled" or "ignored" => "Écartée",
        _ => "—"
    };
    public string Notes => Proposal.Notes ?? "";
    /// <summary>
    /// An order can be created only from a production proposal that carries a bill of materials id.
    /// </summary>
    public bool CanCreateOrder => Proposal.ProposalType == "produce" && Proposal.BomId.HasValue;
    /// <summary>L'ordre se crée une seule fois : la proposition doit être encore à traiter.</summary>
    public bool HasAction => CanCreateOrder && Proposal.Status == "pending";
    public string ActionLabel => "+ Créer l'OF";
    /// <summary>Une proposition déjà changée en ordre de fabrication.</summary>
    public bool InProgress => Proposal.Status == "converted";
    /// <summary>
    /// Pending is orange, and every other status, including unknown ones, is green.
    /// </summary>
    public IBrush StatusForeground => new SolidColorBrush(Color.Parse(Proposal.Status == "pending" ? "#E67E22" : "#27AE60"));
    public IBrush StatusBackground => new SolidColorBrush(((ISolidColorBrush)StatusForeground).Color, 0.15);
}
