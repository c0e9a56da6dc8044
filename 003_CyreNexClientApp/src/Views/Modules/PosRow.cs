/*
 * Wraps one point-of-sale transaction for display as a list row, turning its fields into display
 * text, a total colour and a cancel-eligibility flag. Every property is recomputed from Tx on each
 * read, and no change notification is raised.
 */
namespace CyreNex.Client.App.Views.Modules;

public sealed class PosRow
{
    /// <summary>
    /// Both brushes are static, so every row shares the same two instances.
    /// </summary>
    private static readonly Avalonia.Media.IBrush Normal =
        new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#1A2733"));
    private static readonly Avalonia.Media.IBrush Grise =
        new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#8A94A0"));

    public CyreNex.Tenant.Domain.Entities.PosTransaction Tx { get; }

    public PosRow(CyreNex.Tenant.Domain.Entities.PosTransaction tx)
    {
        Tx = tx;
    }

    public string Number => Tx.TxNumber;

    public bool IsCancelled => Tx.Status == CyreNex.Tenant.Domain.Entities.PosStatus.Cancelled;

    public string TotalText => Tx.Total.ToString("C2");

    // Ligne annulée : totaux en gris pour la lecture visuelle
    public Avalonia.Media.IBrush TotalBrush => IsCancelled ? Grise : Normal;

    public bool HasReceipt => Tx.InvoiceId is not null;

    // Annulable : non annulée + (sans reçu, ou reçu du jour)
    public bool CanCancel => !IsCancelled &&
        (Tx.InvoiceId is null
         || Tx.TxDate.ToLocalTime().Date == System.DateTime.Today);

    public string Detail
    {
        get
        {
            var when = Tx.TxDate.ToLocalTime();
            // The date check is done on local time, so a sale's "today" label depends on the
            // machine's time zone.
            var date = when.Date == System.DateTime.Today
                ? $"aujourd'hui {when:HH:mm}" : when.ToString("yyyy-MM-dd HH:mm");
            var cust = Tx.Customer?.Name ?? "—";
            var count = Tx.Lines.Count;
            // A count of 0 or 1 stays singular ("0 article", "1 article"), and only 2 or more adds
            // "s".
            return $"{date} · {cust} · {MethodLabel(Tx.PaymentMethod)} · {count} article{(count > 1 ? "s" : "")}";
        }
    }

    /// <summary>
    /// If the cancellation time is null, the text keeps "Annulée le " with nothing after it before
    /// any email or reason.
    /// </summary>
    public string CancelText => IsCancelled
        ? "Annulée le " + (Tx.CancelledAtUtc?.ToLocalTime().ToString("yyyy-MM-dd HH:mm") ?? "")
          + (string.IsNullOrWhiteSpace(Tx.CancelledByEmail) ? "" : " par " + Tx.CancelledByEmail)
          + (string.IsNullOrWhiteSpace(Tx.CancelReason) ? "" : " — " + Tx.CancelReason)
        : "";

    /// <summary>
    /// Any payment method not listed here maps to "autre".
    /// </summary>
    public static string MethodLabel(CyreNex.Tenant.Domain.Entities.PosPaymentMethod m) => m switch
    {
        CyreNex.Tenant.Domain.Entities.PosPaymentMethod.Cash   => "comptant",
        CyreNex.Tenant.Domain.Entities.PosPaymentMethod.Debit  => "débit",
        CyreNex.Tenant.Domain.Entities.PosPaymentMethod.Credit => "crédit",
        CyreNex.Tenant.Domain.Entities.PosPaymentMethod.Cheque => "chèque",
        _ => "autre",
    };
}
