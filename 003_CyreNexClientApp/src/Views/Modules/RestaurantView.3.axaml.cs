/*
 * Partial user control whose constructor builds the view from its Avalonia markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public partial class RestaurantView : UserControl
{
    public RestaurantView()
    {
        // Loads the markup-defined layout, so controls exist afterwards.
        InitializeComponent();
    }
}
