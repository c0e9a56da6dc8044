/*
 * Declares the save button field shared across the UtilisateurDialog partial class.
 */
using Avalonia.Controls;

namespace CyreNex.Client.App.Views;

public sealed partial class UtilisateurDialog
{
    private readonly Button _enregistrer;
}
