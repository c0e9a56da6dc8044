using System.Net.Http;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Client.App.Helpers;
using CyreNex.Client.App.Models;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules
{
    public partial class SocialMediaView : UserControl
    {
    }
}
