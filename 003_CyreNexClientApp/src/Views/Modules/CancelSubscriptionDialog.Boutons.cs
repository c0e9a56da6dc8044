/*
 * Exposes the dialog's confirm and back buttons as read-only properties.
 */
using Avalonia.Controls;

namespace CyreNex.Client.App.Views.Modules;

public sealed partial class CancelSubscriptionDialog
{
    public Button ConfirmButton { get; }
    public Button BackButton { get; }
}
