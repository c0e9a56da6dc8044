namespace CyreNex.Mobile.Services;

/// <summary>
/// Pièce jointe : type de média, contenu encodé en base64 et nom de fichier.
/// </summary>
public sealed record ForgeronAttachment(string MediaType, string DataBase64, string FileName);
