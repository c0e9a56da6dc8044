using System.Net.Http.Json;

namespace CyreNex.Client.App.Services;

/// <summary>
/// A Kind made only of whitespace counts as absent, so the family is derived from Rate instead.
/// </summary>
public sealed record TaxCodeInfo(
    Guid Id, string Code, string Name, decimal Rate, bool IsActive,
    string? Kind = null, string? Jurisdiction = null)
{
    // Famille TPS/TVQ : Kind serveur en priorité, sinon dérivation locale par taux
    // via BankTaxPreview.KindOf. Null quand Kind vaut « Aucune ».
    public string? Famille =>
        string.IsNullOrWhiteSpace(Kind) ? BankTaxPreview.KindOf(Rate) : (Kind == "Aucune" ? null : Kind);
}
