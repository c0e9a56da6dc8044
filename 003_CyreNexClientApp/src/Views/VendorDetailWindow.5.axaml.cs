/*
 * Avalonia window code-behind whose constructor only loads its markup layout.
 */
using Avalonia.Controls;

namespace CyreNex.Client.App.Views;

public partial class VendorDetailWindow : Window
{
    public VendorDetailWindow()
    {
        // Builds the controls declared in the window's markup.
        InitializeComponent();
    }
}
