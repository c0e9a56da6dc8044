/*
 * Maps body-shop enums to French display labels; PhotoZoneFr builds on PhotoViewFr by adding an
 * interior or exterior prefix, and returns an empty string whenever the view has no label.
 */
namespace CyreNex.Tenant.Domain.Entities;

/// <summary>Libellés français des énumérations carrosserie (ADR-0042, spec 3.A).</summary>
public static class BodyShopLabels
{
    /// <summary>
    /// Values without a case fall back to the enum identifier, so a newly added operation still
    /// displays something rather than nothing.
    /// </summary>
    public static string OperationFr(BodyOperationType op) => op switch
    {
        BodyOperationType.Replace => "Remplacement",
        BodyOperationType.Repair => "Réparation",
        BodyOperationType.Paint => "Peinture",
        BodyOperationType.Blend => "Fondu",
        BodyOperationType.RemoveInstall => "Dépose/repose",
        BodyOperationType.Align => "Ajustement",
        BodyOperationType.FrameStructural => "Châssis",
        BodyOperationType.Glass => "Vitrage",
        BodyOperationType.Mechanical => "Mécanique",
        BodyOperationType.Detail => "Finition",
        _ => op.ToString(),
    };

    /// <summary>
    /// Unlike OperationFr, a view without a case maps to an empty string, which PhotoZoneFr treats
    /// as having no zone.
    /// </summary>
    public static string PhotoViewFr(PhotoView view) => view switch
    {
        PhotoView.FrontLeft => "avant-gauche (3/4)",
        PhotoView.Front => "avant",
        PhotoView.FrontRight => "avant-droit (3/4)",
        PhotoView.Right => "côté droit",
        PhotoView.RearRight => "arrière-droit (3/4)",
        PhotoView.Rear => "arrière",
        PhotoView.RearLeft => "arrière-gauche (3/4)",
        PhotoView.Left => "côté gauche",
        PhotoView.Roof => "toit",
        PhotoView.EngineBay => "compartiment moteur",
        PhotoView.Odometer => "odomètre",
        PhotoView.Vin => "plaque VIN",
        PhotoView.InteriorFront => "intérieur avant",
        PhotoView.InteriorRear => "intérieur arrière",
        PhotoView.InteriorDash => "tableau de bord",
        PhotoView.Trunk => "coffre",
        PhotoView.Damage => "gros plan du dommage",
        PhotoView.Other => "autre",
        _ => "",
    };

    /// <summary>Zone d'une photo : « Extérieur · avant-gauche (3/4) ».</summary>
    public static string PhotoZoneFr(PhotoView view, bool isInterior)
    {
        string v = PhotoViewFr(view);
        // Without this check, an unlabeled view would render as "Extérieur · " with a dangling
        // separator.
        if (v.Length == 0) return "";
        // FrontLeft with isInterior false gives "Extérieur · avant-gauche (3/4)"; the flag only
        // picks the prefix, so Trunk with true gives "Intérieur · coffre".
        return (isInterior ? "Intérieur" : "Extérieur") + " · " + v;
    }
}
