namespace CyreNex.Client.App.Services;

/// <summary>Un écran qui donne lui-même son contexte au Forgeron (enregistrement, champs, filtres).</summary>
public interface IForgeronContexte
{
    /// <summary>Complète le contexte de base (module) capturé par ForgeronEcranContexte.</summary>
    ForgeronEcran Contexte(ForgeronEcran ecran);
}
