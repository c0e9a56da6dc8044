using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace CyreNex.Mobile.Views;

public partial class MainWindow : Window
{
public MainWindow()
    {
        InitializeComponent();
    }
}
