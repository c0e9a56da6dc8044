using Avalonia.Data.Converters;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Converters;

/// <summary>Zone d'une photo de carrosserie (« Extérieur · avant-gauche (3/4) »), lue sur la photo entière.</summary>
public static class PhotoZoneFrConverter
{
    public static readonly IValueConverter Instance =
        new FuncValueConverter<EstimatePhoto?, string>(p => p is null ? "" : BodyShopLabels.PhotoZoneFr(p.View, p.IsInterior));
}

/// <summary>Libellé français d'une opération de carrosserie (Remplacement, Réparation, Peinture…).</summary>
public static class BodyOperationFrConverter
{
    public static readonly IValueConverter Instance =
        new FuncValueConverter<BodyOperationType, string>(BodyShopLabels.OperationFr);
}
