/*
 * Wraps one Quote and exposes read-only display strings and a status brush for list binding, each
 * recomputed from the quote on every get.
 */
using Avalonia;
using Avalonia.Media;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public sealed class QuoteRow
{
    public Quote Quote { get; }

    public string Number           => Quote.Number;
    /// <summary>
    /// An em dash stands in when the quote has no customer.
    /// </summary>
    public string CustomerName     => Quote.Customer?.Name ?? "—";
    public string IssueDateText    => Quote.IssueDate.ToString("yyyy-MM-dd");
    public string ExpiryDateText   => Quote.ExpiryDate.ToString("yyyy-MM-dd");
    /// <summary>
    /// "C2" formats with the current culture's currency symbol and two decimals.
    /// </summary>
    public string TotalText        => Quote.Total.ToString("C2");
    public string StatusFr         => StatusLabel(Quote.Status);

    /// <summary>
    /// Any status without a label here falls back to the enum member name.
    /// </summary>
    public static string StatusLabel(QuoteStatus s) => s switch
    {
        QuoteStatus.Draft    => "Brouillon",
        QuoteStatus.Sent     => "Envoyée",
        QuoteStatus.Accepted => "Acceptée",
        QuoteStatus.Declined  => "Refusée",
        QuoteStatus.Expired  => "Expirée",
        QuoteStatus.ConvertedToInvoice => "Convertie",
        _                     => s.ToString(),
    };

    /// <summary>
    /// A new brush is parsed on each get; Draft and any unlisted status get the grey default.
    /// </summary>
    public IBrush StatusBrush => Quote.Status switch
    {
        QuoteStatus.Accepted or QuoteStatus.ConvertedToInvoice => Brush.Parse("#27AE60"),
        QuoteStatus.Declined or QuoteStatus.Expired    => Brush.Parse("#E74C3C"),
        QuoteStatus.Sent                              => Brush.Parse("#2980B9"),
        _                                              => Brush.Parse("#7F8C8D"),
    };

    public QuoteRow(Quote q) { Quote = q; }
}
