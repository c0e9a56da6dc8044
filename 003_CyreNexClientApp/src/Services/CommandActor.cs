namespace CyreNex.Client.App.Services;

/// <summary>Qui demande une action (l'usager de la session), joint aux suppressions envoyées au serveur.</summary>
public sealed record CommandActor(string? Email)
{
    public static CommandActor Request() => new(AppState.Current.User?.Email);
}
