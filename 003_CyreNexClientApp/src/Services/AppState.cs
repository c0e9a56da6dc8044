using System;
using CyreNex.Shared.Auth;

namespace CyreNex.Client.App.Services;

/// <summary>
/// La session ouverte : serveur, jeton et utilisateur. La coquille la remplit à l'ouverture de la session.
/// </summary>
public sealed class AppState
{
    public static AppState Current { get; } = new();

    /// <summary>Adresse du serveur CyreNex ; CYRENEX_API_URL la donne quand elle est définie.</summary>
    public string ApiBaseUrl { get; set; } = Environment.GetEnvironmentVariable("CYRENEX_API_URL") is { Length: > 0 } url
        ? url
        : "http://127.0.0.1:5080";

    public string? AccessToken { get; set; }
    public UserInfo? User { get; set; }
    public bool IsOwner { get; set; }
    public bool MustChangePassword { get; set; }
    public bool TwoFactorSetupRequired { get; set; }
    public ServerModeInfo? ServerMode { get; set; }

    /// <summary>Fournisseur à présélectionner dans le prochain bon de commande (fiche fournisseur → Bons de commande).</summary>
    public Guid? PendingNewPurchaseOrderVendorId { get; set; }
}

/// <summary>Mode serveur : l'entreprise est configurée sur le serveur, sans vérification au démarrage.</summary>
public sealed record ServerModeInfo(bool ServerMode);
