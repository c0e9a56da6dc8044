/*
 * Wraps a Lead as a read-only display row and computes its text and brushes on each read from the
 * wrapped Lead. A non-null ConvertedCustomerId overrides the stored status: the status shows as
 * converted in the won colour, there is no next stage, and conversion is not offered.
 * CrmView.StatusFr supplies the status names, and all instances share the static brushes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public sealed class CrmLeadRow(Lead lead)
{
    public Lead Lead { get; } = lead;

    public string Name => Lead.Name;

    public string CompanyText => Lead.CompanyName ?? "";

    public string EmailText => Lead.Email ?? "";

    /// <summary>
    /// "C2" formats with the current culture's currency symbol and two decimals.
    /// </summary>
    public string ValueText => Lead.EstimatedValue.ToString("C2");

    private static readonly IBrush NewBrush = new SolidColorBrush(Color.Parse("#2980B9"));
    private static readonly IBrush ContactedBrush = new SolidColorBrush(Color.Parse("#8E44AD"));
    private static readonly IBrush QualifiedBrush = new SolidColorBrush(Color.Parse("#E67E22"));
    private static readonly IBrush ProposalBrush = new SolidColorBrush(Color.Parse("#D35400"));
    private static readonly IBrush WonBrush = new SolidColorBrush(Color.Parse("#27AE60"));
    private static readonly IBrush LostBrush = new SolidColorBrush(Color.Parse("#7F8C8D"));
    private static readonly IBrush NormalBrush = new SolidColorBrush(Color.Parse("#1B2733"));
    private static readonly IBrush LateBrush = new SolidColorBrush(Color.Parse("#C0392B"));

    private bool IsConverted => Lead.ConvertedCustomerId is not null;

    public string StatusText => IsConverted ? "Converti" : CrmView.StatusFr(Lead.Status);

    /// <summary>
    /// Any status not listed, including New, falls back to NewBrush.
    /// </summary>
    public IBrush StatusBrush => IsConverted
        ? WonBrush
        : Lead.Status switch
        {
            LeadStatus.Contacted => ContactedBrush,
            LeadStatus.Qualified => QualifiedBrush,
            LeadStatus.Proposal => ProposalBrush,
            LeadStatus.Won => WonBrush,
            LeadStatus.Lost => LostBrush,
            _ => NewBrush
        };

    /// <summary>
    /// A lead counts as open only while it is unconverted and neither Won nor Lost, so closed leads
    /// are never flagged late.
    /// </summary>
    private bool IsOpen => !IsConverted && Lead.Status != LeadStatus.Won && Lead.Status != LeadStatus.Lost;

    public string NextActionText => Lead.NextActionDate is { } d ? d.ToString("yyyy-MM-dd") : "—";

    /// <summary>
    /// Compares calendar dates only, so a date of today stays NormalBrush and only yesterday or
    /// earlier turns LateBrush.
    /// </summary>
    public IBrush NextActionBrush => IsOpen && Lead.NextActionDate is { } d && d.Date < System.DateTime.Today
        ? LateBrush
        : NormalBrush;

    /// <summary>
    /// Won leads can still be converted; only Lost or already converted leads cannot.
    /// </summary>
    public bool CanConvert => !IsConverted && Lead.Status != LeadStatus.Lost;

    /// <summary>La prochaine étape du pipeline (null si terminé : gagné / perdu / converti).</summary>
    public LeadStatus? NextStage => IsConverted ? null : Lead.Status switch
    {
        LeadStatus.New => LeadStatus.Contacted,
        LeadStatus.Contacted => LeadStatus.Qualified,
        LeadStatus.Qualified => LeadStatus.Proposal,
        LeadStatus.Proposal => LeadStatus.Won,
        _ => null
    };

    /// <summary>
    /// Returns an empty label rather than null when the pipeline has no further stage.
    /// </summary>
    public string NextStageLabel => NextStage is { } s ? "→ " + CrmView.StatusFr(s) : "";

    public bool HasNextStage => NextStage is not null;
}
