namespace CyreNex.Shared.Contracts.DTOs.Finance;

/// <summary>Filtre de statut d'une liste de bons de commande : tous, brouillons, envoyés (reçus en partie compris), reçus.</summary>
public enum StatusFilter { All, Draft, Sent, Received }
