/*
 * Tests the plausibility checks of ControlesDates on dates, due dates and currency codes, against
 * a fixed today of 15 June 2025. Each check returns a French message, or null when the value
 * passes.
 */
using CyreNex.Tenant.Domain.Entities;
using Xunit;

namespace CyreNex.Core.Tests;

public class ControlesDatesTests
{
    static readonly DateTime Aujourdhui = new(2025, 6, 15);

    /// <summary>
    /// Exactly three years ahead passes, but one minute later fails. The default DateTime counts as
    /// missing.
    /// </summary>
    [Theory]
    [InlineData("2028-06-15", null)]
    [InlineData(null, "La date est requise.")]
    [InlineData("1989-12-31", "La date est trop ancienne (avant 1990) : vérifiez l'année.")]
    [InlineData("2028-06-15T00:01", "La date est trop loin dans le futur (plus de 3 ans) : vérifiez l'année.")]
    public void Date_plausible(string? date, string? message)
        => Assert.Equal(message, ControlesDates.Valider(date is null ? default : DateTime.Parse(date, System.Globalization.CultureInfo.InvariantCulture), "La date", Aujourdhui));

    /// <summary>
    /// Only the calendar day is compared, so a due date on the invoice day at an earlier hour
    /// passes. For 1980, the too-old message is expected rather than the before-invoice one.
    /// </summary>
    [Theory]
    [InlineData(null, null)]
    [InlineData("2025-06-01T08:00", null)]
    [InlineData("2025-05-31", "La date d'échéance ne peut pas précéder la date de la facture.")]
    [InlineData("1980-01-01", "La date d'échéance est trop ancienne (avant 1990) : vérifiez l'année.")]
    public void Echeance_pas_avant_la_facture(string? echeance, string? message)
        => Assert.Equal(message, ControlesDates.ValiderEcheance(new DateTime(2025, 6, 1, 17, 0, 0),
            echeance is null ? null : DateTime.Parse(echeance, System.Globalization.CultureInfo.InvariantCulture), Aujourdhui));

    /// <summary>
    /// A blank currency passes. The code is trimmed and compared without regard to case.
    /// </summary>
    [Theory]
    [InlineData(" ", null)]
    [InlineData(" cad ", null)]
    [InlineData("CA", "La devise doit être un code de trois lettres (ex. CAD).")]
    [InlineData("C4D", "La devise doit être un code de trois lettres (ex. CAD).")]
    public void Devise_iso_a_trois_lettres(string devise, string? message)
        => Assert.Equal(message, ControlesDates.ValiderDevise(devise));
}
