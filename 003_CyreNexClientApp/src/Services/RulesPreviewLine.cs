namespace CyreNex.Client.App.Services;

/// <summary>Ligne d'aperçu de l'application d'une règle à une transaction.</summary>
public sealed record RulesPreviewLine(string Date, string Description, decimal Montant, string Regle, string Action);
