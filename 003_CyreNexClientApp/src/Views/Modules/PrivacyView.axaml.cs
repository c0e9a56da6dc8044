using Avalonia.Controls;
using Avalonia.Markup.Xaml;
namespace CyreNex.Client.App.Views.Modules;

public class PrivacyView : UserControl
{
    public PrivacyView() { InitializeComponent(); }

    /// <summary>
    /// Passing false skips loading the XAML, leaving the control empty.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
