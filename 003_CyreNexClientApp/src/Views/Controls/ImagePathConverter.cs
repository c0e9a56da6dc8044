using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;

namespace CyreNex.Client.App.Views.Controls;

/// <summary>Image d'un fichier du poste ; null quand le chemin n'y existe pas.</summary>
public static class ImagePathConverter
{
    public static readonly IValueConverter Default =
        new FuncValueConverter<string?, Bitmap?>(p => File.Exists(p) ? new Bitmap(p) : null);
}
