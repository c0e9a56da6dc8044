/*
 * Builds account statements for a customer or a vendor as dated lines with a balance due, then
 * draws them into a PDF byte array with PDFsharp. Build gathers and orders the lines and computes
 * the balance. Render lays the document out from top to bottom, adding pages as rows run past the
 * bottom limit. The static constructor runs before either method is first used.
 */
using Avalonia.Platform;
using CyreNex.Shared.Dtos;
using CyreNex.Tenant.Domain.Entities;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace CyreNex.Client.App.Services;

/// <summary>Relevé prêt à dessiner : entreprise émettrice, destinataire, lignes datées et solde dû.</summary>
public sealed record StatementDocument(string Title, CompanyProfileDto? Company, string Recipient, List<StatementLine> Lines, decimal BalanceDue);

/// <summary>
/// Amount fills the MONTANT column and Settled fills the RÉGLÉ column; a zero leaves that cell
/// blank.
/// </summary>
public sealed record StatementLine(DateTime Date, string Label, decimal Amount, decimal Settled);

/// <summary>Relevés de compte (client ou fournisseur) dessinés sur le poste avec PDFsharp.</summary>
public static class StatementPdfService
{
    static StatementPdfService()
    {
        // PDFsharp ne trouve pas seul les polices hors Windows : on lui donne l'Inter livrée avec l'application.
        GlobalFontSettings.FontResolver ??= new InterFontResolver();
    }

    /// <summary>Factures émises au débit, paiements et notes de crédit en règlement ; le solde est celui des factures.</summary>
    public static StatementDocument Build(Customer c, List<Invoice> invoices, List<PaymentReceived> payments,
        List<CreditRefund> credits, CompanyProfileDto? profile)
    {
        // Draft and cancelled invoices are left out of both the lines and the balance.
        var emises = invoices.Where(i => i.Status != InvoiceStatus.Draft && i.Status != InvoiceStatus.Cancelled).ToList();
        // Invoices become debits, while payments and credit notes become settlements, all sorted
        // by date. OrderBy is stable, so same-day lines keep invoices before payments before
        // credits.
        var lignes = emises.Select(i => new StatementLine(i.IssueDate, $"Facture {i.Number}", i.Total, 0m))
            .Concat(payments.Select(p => new StatementLine(p.Date, $"Paiement ({p.Method.ToQuoteString()})", 0m, p.Amount)))
            .Concat(credits.Select(r => new StatementLine(r.Date, $"Note de crédit {r.DisplayNumber}", 0m, r.Amount)))
            .OrderBy(l => l.Date).ToList();
        // The balance is the sum of each issued invoice's BalanceDue, not the listed debits minus
        // the listed settlements.
        return new StatementDocument("Relevé de compte", profile, c.Name, lignes, emises.Sum(i => i.BalanceDue));
    }

    /// <summary>Relevé fournisseur : chaque facture reçue avec ce qui en est réglé ; le solde est ce qui reste à payer.</summary>
    public static StatementDocument Build(Vendor v, List<VendorBill> bills, CompanyProfileDto? profile)
    {
        var recues = bills.Where(b => b.Status != VendorBillStatus.Draft).OrderBy(b => b.IssueDate).ToList();
        // Settled is the part already paid on each bill; for example, a total of 500 with a
        // balance of 120 shows 380 settled.
        var lignes = recues.Select(b => new StatementLine(b.IssueDate, $"Facture {b.Number}", b.Total, b.Total - b.Balance)).ToList();
        // Only draft bills are excluded; the balance sums what remains unpaid on the rest.
        return new StatementDocument("Relevé fournisseur", profile, v.Name, lignes, recues.Sum(b => b.Balance));
    }

    public static byte[] Render(StatementDocument doc)
    {
        using var pdf = new PdfDocument();
        pdf.Info.Title = $"{doc.Title} — {doc.Recipient}";
        var titre = new XFont("Inter", 16, XFontStyleEx.Bold);
        var gras = new XFont("Inter", 10, XFontStyleEx.Bold);
        var texte = new XFont("Inter", 10, XFontStyleEx.Regular);
        // g stays null until NouvellePage runs, so Ligne may only be called after the first
        // NouvellePage call.
        XGraphics g = null!;
        double y = 0;
        // Disposes the previous page's graphics, opens a new page and resets y to the 50-point top
        // margin.
        void NouvellePage()
        {
            g?.Dispose();
            g = XGraphics.FromPdfPage(pdf.AddPage());
            y = 50;
        }
        // Left-aligned cells get a 400-wide box starting at x, while right-aligned cells get a
        // zero-width box so their text ends at x. Each call then moves y down 16 points.
        void Ligne(XFont f, params (string Texte, double X, bool Droite)[] cellules)
        {
            foreach (var (t, x, droite) in cellules)
                g.DrawString(t, f, XBrushes.Black, new XRect(x, y, droite ? 0 : 400, 14),
                    droite ? XStringFormats.TopRight : XStringFormats.TopLeft);
            y += 16;
        }

        NouvellePage();
        if (doc.Company is { } e)
        {
            Ligne(gras, (e.Name, 50, false));
            foreach (var info in new[] { e.Address, e.Phone, e.Email, e.TaxNumbers }.Where(s => !string.IsNullOrWhiteSpace(s)))
                Ligne(texte, (info!, 50, false));
            y += 10;
        }
        Ligne(titre, (doc.Title, 50, false));
        y += 6;
        Ligne(texte, ($"Destinataire : {doc.Recipient}", 50, false), ($"Date : {DateTime.Today:yyyy-MM-dd}", 545, true));
        y += 10;
        Ligne(gras, ("DATE", 50, false), ("LIBELLÉ", 130, false), ("MONTANT", 460, true), ("RÉGLÉ", 545, true));
        foreach (var l in doc.Lines)
        {
            // The page break is checked only before each statement row, so the header and the
            // final balance row are drawn wherever y stands.
            if (y > 780) NouvellePage();
            Ligne(texte, (l.Date.ToString("yyyy-MM-dd"), 50, false), (l.Label, 130, false),
                (l.Amount == 0 ? "" : $"{l.Amount:N2} $", 460, true), (l.Settled == 0 ? "" : $"{l.Settled:N2} $", 545, true));
        }
        y += 10;
        Ligne(gras, ("SOLDE DÛ", 130, false), ($"{doc.BalanceDue:N2} $", 545, true));
        // Disposes the last page's graphics before saving, since earlier pages were disposed by
        // NouvellePage.
        g.Dispose();

        using var ms = new MemoryStream();
        pdf.Save(ms);
        return ms.ToArray();
    }

    private sealed class InterFontResolver : IFontResolver
    {
        /// <summary>
        /// Every family name maps to Inter; italic is ignored, and only bold selects the Inter-Bold
        /// face.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            => new(isBold ? "Inter-Bold" : "Inter-Regular");

        /// <summary>
        /// Loads the face name returned above as a TTF file from Avalonia's Inter font assets, so
        /// that name must match a file there, such as Inter-Bold.ttf.
        /// </summary>
        public byte[] GetFont(string faceName)
        {
            using var s = AssetLoader.Open(new Uri($"avares://Avalonia.Fonts.Inter/Assets/{faceName}.ttf"));
            using var ms = new MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        }
    }
}
