using System.Globalization;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Mobile.Models;
using CyreNex.Mobile.ViewModels;

namespace CyreNex.Mobile.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// GetCultureInfo returns a cached read-only instance, so the fr-CA culture cannot be modified.
    /// </summary>
    private static readonly CultureInfo FR = CultureInfo.GetCultureInfo("fr-CA");
}
