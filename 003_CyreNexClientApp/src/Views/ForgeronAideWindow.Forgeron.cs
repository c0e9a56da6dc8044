/*
 * Declares the send button field of the ForgeronAideWindow partial class.
 */
using Avalonia.Controls;

namespace CyreNex.Client.App.Views;

public sealed partial class ForgeronAideWindow
{
    private readonly Button _send;
}
