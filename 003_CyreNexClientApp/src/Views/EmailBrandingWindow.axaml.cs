/*
 * Avalonia window whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace CyreNex.Client.App.Views;

public partial class EmailBrandingWindow : Window
{
    public EmailBrandingWindow()
    {
        // Builds the controls declared in the window's markup.
        InitializeComponent();
    }
}
