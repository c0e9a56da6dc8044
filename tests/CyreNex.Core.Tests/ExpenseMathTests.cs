/*
 * Tests ExpenseMath. Normalize cleans and rounds an Expense in place, and Validate then returns
 * the first French refusal or null. SameAccountingEffect compares two expenses, SplitTaxTotal
 * breaks a total tax into its GST and QST parts, and PickCategoryAccount suggests an expense
 * account from a chart. The validation cases start from a minimal valid expense and change one
 * field each.
 */
using CyreNex.Tenant.Domain.Entities;
using Xunit;

namespace CyreNex.Core.Tests;

public class ExpenseMathTests
{
    /// <summary>
    /// Untidy input: padded text, a blank vendor, amounts with three decimals, a tax total that
    /// does not match its parts, lowercase codes, and a payee set while the expense is not
    /// reimbursable.
    /// </summary>
    static Expense Depense() => new()
    {
        Date = new DateTime(2025, 3, 10), Description = "  Papier  ", VendorName = " ", Category = ExpenseCategory.OfficeSupplies,
        Amount = 100.005m, TaxAmount = 99m, GstAmount = 5.004m, QstAmount = 9.975m, PaymentMethod = " creditcard ", Currency = " usd ", ReimbursableTo = "Paul",
    };

    [Fact]
    public void Depense_normalisee_puis_valide()
    {
        var x = Depense();
        ExpenseMath.Normalize(x);

        // 100.005 → 100.01 and 9.975 → 9.98 show midpoints rounding away from zero. The tax total
        // of 99 is replaced by 5.00 + 9.98 = 14.98, and a blank vendor becomes null.
        Assert.Equal(("Papier", (string?)null, 100.01m, 14.98m, 5.00m, 9.98m), (x.Description, x.VendorName, x.Amount, x.TaxAmount, x.GstAmount!.Value, x.QstAmount!.Value));
        // The payment method and currency are put in canonical form, and the payee is cleared
        // because IsReimbursable is false.
        Assert.Equal(("CreditCard", "USD", (string?)null), (x.PaymentMethod, x.Currency, x.ReimbursableTo));
        Assert.Null(ExpenseMath.Validate(x));

        var y = Depense();
        ExpenseMath.Normalize(y);
        // A different time of day and a lowercase currency do not change the accounting effect,
        // but one added cent does.
        y.Date = y.Date.AddHours(15);
        y.Currency = "usd";
        Assert.True(ExpenseMath.SameAccountingEffect(x, y));
        y.Amount += 0.01m;
        Assert.False(ExpenseMath.SameAccountingEffect(x, y));
    }

    /// <summary>
    /// On a 100 base the expected parts are 5.00 and 9.975 → 9.98. Totals within a cent split:
    /// 14.99 gives 5.00 + 9.99, 5.01 is all GST and 9.97 all QST. Totals off by two cents, such as
    /// 15.00, and any tax on a zero base do not split; a zero tax splits trivially.
    /// </summary>
    [Theory]
    [InlineData(100, 14.99, 5.00, 9.99, true)]
    [InlineData(100, 5.01, 5.01, 0, true)]
    [InlineData(100, 9.97, 0, 9.97, true)]
    [InlineData(100, 15.00, 0, 0, false)]
    [InlineData(100, 0, 0, 0, true)]
    [InlineData(0, 5, 0, 0, false)]
    public void Total_de_taxes_decompose_en_tps_et_tvq(double avantTaxes, double taxes, double tps, double tvq, bool decompose)
        => Assert.Equal(((decimal)tps, (decimal)tvq, decompose), ExpenseMath.SplitTaxTotal((decimal)avantTaxes, (decimal)taxes, 0.05m, 0.09975m));

    /// <summary>
    /// A small chart of accounts with fresh ids, where only the numbers and names bear on the
    /// suggestion.
    /// </summary>
    static readonly ExpenseMath.AccountRef[] Comptes =
    {
        new(Guid.NewGuid(), "7000", "Loyer"), new(Guid.NewGuid(), "6310", "Papeterie et fournitures"),
        new(Guid.NewGuid(), "6300", "Frais divers"), new(Guid.NewGuid(), "6010", "Électricité"), new(Guid.NewGuid(), "6005", "Téléphonie cellulaire"),
    };

    /// <summary>
    /// Other maps to the general 6300 account, Utilities picks 6010 over the cellular 6005, and
    /// Insurance finds no account, so the result is null.
    /// </summary>
    [Theory]
    [InlineData(ExpenseCategory.Other, "6300")]
    [InlineData(ExpenseCategory.OfficeSupplies, "6310")]
    [InlineData(ExpenseCategory.Utilities, "6010")]
    [InlineData(ExpenseCategory.Rent, "7000")]
    [InlineData(ExpenseCategory.Insurance, null)]
    public void Compte_de_charge_suggere(ExpenseCategory categorie, string? numero)
        => Assert.Equal(numero, ExpenseMath.PickCategoryAccount(categorie, Comptes)?.Number);

    /// <summary>
    /// The messages are compared exactly. Since the baseline passes, each message comes from its
    /// single change, such as an amount of 100 000 000, a two-letter currency or the undefined
    /// category value 42.
    /// </summary>
    public static TheoryData<string, Action<Expense>> Refus => new()
    {
        { "La description de la dépense est requise.", x => x.Description = " " },
        { "La description dépasse 500 caractères.", x => x.Description = new string('x', 501) },
        { "La date de la dépense est requise.", x => x.Date = default },
        { "La date de la dépense est trop ancienne (avant 1990) : vérifiez l'année.", x => x.Date = new DateTime(1989, 12, 31) },
        { "Le montant de la dépense ne peut pas être négatif.", x => x.Amount = -1 },
        { "Le montant des taxes ne peut pas être négatif.", x => x.TaxAmount = -1 },
        { "La TPS ne peut pas être négative.", x => x.GstAmount = -1 },
        { "La TVQ ne peut pas être négative.", x => x.QstAmount = -1 },
        { "Montant trop élevé.", x => x.Amount = 100_000_000m },
        { "Mode de paiement inconnu.", x => x.PaymentMethod = "Bitcoin" },
        { "La devise doit être un code de trois lettres (ex. CAD).", x => x.Currency = "CA" },
        { "Catégorie inconnue.", x => x.Category = (ExpenseCategory)42 },
        { "Le nom du fournisseur dépasse 200 caractères.", x => x.VendorName = new string('x', 201) },
        { "Le nom de la personne à rembourser dépasse 256 caractères.", x => x.ReimbursableTo = new string('x', 257) },
        { "Indiquez à qui la dépense doit être remboursée.", x => { x.IsReimbursable = true; x.ReimbursableTo = " "; } },
    };

    [Theory, MemberData(nameof(Refus))]
    public void Depense_invalide_refusee(string message, Action<Expense> gater)
    {
        // A minimal valid expense with every optional field left unset.
        var x = new Expense { Date = new DateTime(2025, 3, 10), Description = "Papier", Amount = 10, Category = ExpenseCategory.OfficeSupplies };
        gater(x);
        Assert.Equal(message, ExpenseMath.Validate(x));
    }
}
