namespace CyreNex.Client.App.Services;

/// <summary>Fichiers produits sur le poste (exports) : le dossier Téléchargements de l'utilisateur.</summary>
public static class TelechargementsLocaux
{
    /// <summary>Chemin complet du fichier dans le dossier Téléchargements, créé au besoin.</summary>
    public static string Chemin(string nomFichier)
    {
        var dossier = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        Directory.CreateDirectory(dossier);
        return Path.Combine(dossier, nomFichier);
    }
}
