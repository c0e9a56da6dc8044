/*
 * Wraps one ServiceTicket as a display row. It turns the ticket's fields into text, using "—"
 * where a value is missing, and picks a status colour from a fixed set of brushes. It also works
 * out the one forward step in the ticket workflow. Priority and status wording comes from
 * ServiceTicketsView's static helpers. NextStatus, NextLabel and HasNext together describe the
 * action for that step.
 */
using System.Net.Http;
using System.Text.Json;
using Avalonia;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public sealed class ServiceTicketRow
{
    private static readonly IBrush OpenBrush = new SolidColorBrush(Color.Parse("#2980B9"));
    private static readonly IBrush AssignedBrush = new SolidColorBrush(Color.Parse("#8E44AD"));
    private static readonly IBrush InProgressBrush = new SolidColorBrush(Color.Parse("#E67E22"));
    private static readonly IBrush OnHoldBrush = new SolidColorBrush(Color.Parse("#7F8C8D"));
    private static readonly IBrush ResolvedBrush = new SolidColorBrush(Color.Parse("#27AE60"));
    private static readonly IBrush ClosedBrush = new SolidColorBrush(Color.Parse("#5A6675"));

    public ServiceTicket Ticket { get; }

    public ServiceTicketRow(ServiceTicket ticket)
    {
        Ticket = ticket;
    }

    public string Number => Ticket.TicketNumber;
    public string Title => Ticket.Title;
    /// <summary>
    /// Falls back to "—" when the customer is absent or its name is blank.
    /// </summary>
    public string CustomerText => !string.IsNullOrWhiteSpace(Ticket.Customer?.Name) ? Ticket.Customer!.Name : "—";
    /// <summary>
    /// Prefers the linked employee's full name, then the raw assignee email, then "—"; e.g. no
    /// employee and a blank email gives "—".
    /// </summary>
    public string AssigneeText => Ticket.AssignedEmployee is not null && !string.IsNullOrWhiteSpace(Ticket.AssignedEmployee.FullName)
        ? Ticket.AssignedEmployee.FullName
        : (string.IsNullOrWhiteSpace(Ticket.AssigneeEmail) ? "—" : Ticket.AssigneeEmail!);
    public string PriorityText => ServiceTicketsView.PriorityFr(Ticket.Priority);
    public string StatusText => ServiceTicketsView.StatusFr(Ticket.Status);
    public string ScheduledText => Ticket.ScheduledDate?.ToString("yyyy-MM-dd") ?? "—";

    /// <summary>
    /// Open and any status not listed share the default blue brush.
    /// </summary>
    public IBrush StatusBrush => Ticket.Status switch
    {
        ServiceTicketStatus.Assigned => AssignedBrush,
        ServiceTicketStatus.InProgress => InProgressBrush,
        ServiceTicketStatus.OnHold => OnHoldBrush,
        ServiceTicketStatus.Resolved => ResolvedBrush,
        ServiceTicketStatus.Closed => ClosedBrush,
        _ => OpenBrush,
    };

    /// <summary>
    /// Open, Assigned and OnHold advance to InProgress, then Resolved, then Closed; Closed and any
    /// unlisted status yield null, ending the chain.
    /// </summary>
    public ServiceTicketStatus? NextStatus => Ticket.Status switch
    {
        ServiceTicketStatus.Open or ServiceTicketStatus.Assigned or ServiceTicketStatus.OnHold => ServiceTicketStatus.InProgress,
        ServiceTicketStatus.InProgress => ServiceTicketStatus.Resolved,
        ServiceTicketStatus.Resolved => ServiceTicketStatus.Closed,
        _ => null,
    };

    /// <summary>
    /// Open and Assigned fall to the default start label; Closed gets an empty label because
    /// NextStatus is null for it.
    /// </summary>
    public string NextLabel => Ticket.Status switch
    {
        ServiceTicketStatus.OnHold => "▶ Reprendre",
        ServiceTicketStatus.InProgress => "✓ Résoudre",
        ServiceTicketStatus.Resolved => "Fermer",
        ServiceTicketStatus.Closed => "",
        _ => "▶ Démarrer",
    };

    /// <summary>
    /// False for Closed, so no forward action applies.
    /// </summary>
    public bool HasNext => NextStatus is not null;
}
