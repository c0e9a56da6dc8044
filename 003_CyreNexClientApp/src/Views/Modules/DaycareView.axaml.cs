using Avalonia.Controls;

namespace CyreNex.Client.App.Views.Modules;

public partial class DaycareView : UserControl
{
}
