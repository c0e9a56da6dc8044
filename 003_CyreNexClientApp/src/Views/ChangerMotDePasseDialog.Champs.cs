/*
 * Declares the OK button field of the password change dialog.
 */
using Avalonia.Controls;

namespace CyreNex.Client.App.Views;

public sealed partial class ChangerMotDePasseDialog
{
    private readonly Button _ok;
}
