namespace CyreNex.Client.App.Services;

/// <summary>Avis entre écrans : une fiche de référence (fournisseur…) a été créée ou modifiée ailleurs dans l'application.</summary>
public static class MasterDataBus
{
    public static event EventHandler? VendorsChanged;

    public static void RaiseVendorsChanged() => VendorsChanged?.Invoke(null, EventArgs.Empty);
}
