using System.Text.Json.Serialization;

namespace CyreNex.Client.App.Services;

/// <summary>
/// Represents a module available in the tenant for permission assignment.
/// </summary>
public sealed record ModuleDisponible(int Id, string Nom);

/// <summary>
/// Container for gabarits (profiles) and available modules.
/// </summary>
public sealed record ProfilsUtilisateurs(List<GabaritProfil> Gabarits, List<ModuleDisponible> ModulesDisponibles);

/// <summary>
/// Result of an admin password reset operation.
/// </summary>
public sealed record ResultatMotDePasse(UtilisateurEntreprise? Utilisateur, string? MotDePasseProvisoire);

// DTOs de vente Restaurant

/// <summary>
/// Server statistics DTO for restaurant sales by server.
/// </summary>
public sealed record RestaurantServerStatsDto(Guid ServerId, string ServerName, int OrderCount, decimal TotalSales, decimal TotalTips, decimal TotalRevenue, decimal AvgTicket);

/// <summary>
/// Hour statistics DTO for restaurant busy hours analysis.
/// </summary>
public sealed record RestaurantHourStatsDto(int Hour, int OrderCount, decimal Revenue);
