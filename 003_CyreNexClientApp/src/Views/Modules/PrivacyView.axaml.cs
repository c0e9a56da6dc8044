using Avalonia.Controls;
using Avalonia.Markup.Xaml;
namespace CyreNex.Client.App.Views.Modules;

// The generated half (from PrivacyView.axaml) supplies InitializeComponent(bool loadXaml = true).
public partial class PrivacyView : UserControl
{
    public PrivacyView() { InitializeComponent(); }
}
