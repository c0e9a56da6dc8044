/*
 * Declares the restore and cancel buttons exposed by RestoreBackupDialog.
 */
using Avalonia.Controls;

namespace CyreNex.Client.App.Views;

public sealed partial class RestoreBackupDialog
{
    public Button RestoreButton { get; }
    public Button CancelButton { get; }
}
