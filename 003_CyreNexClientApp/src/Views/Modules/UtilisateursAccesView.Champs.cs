/*
 * Declares the add button field of the partial UtilisateursAccesView.
 */
using Avalonia.Controls;

namespace CyreNex.Client.App.Views.Modules;

public sealed partial class UtilisateursAccesView
{
    private readonly Button _ajouter;
}
