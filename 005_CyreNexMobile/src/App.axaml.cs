/*
 * Loads the XAML application and, once the framework is ready, gives the desktop or the
 * single-view lifetime a root view bound to a new MainViewModel.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using CyreNex.Mobile.ViewModels;
using CyreNex.Mobile.Views;

namespace CyreNex.Mobile;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    /// <summary>
    /// Each branch builds its own MainViewModel, so the two heads never share state; a lifetime of
    /// any other kind gets no root view.
    /// </summary>
    public override void OnFrameworkInitializationCompleted()
    {
        // Desktop: the phone-sized window hosts MainView; a phone head (single view) shows MainView alone.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new MainWindow { DataContext = new MainViewModel() };
        else if (ApplicationLifetime is ISingleViewApplicationLifetime singleView)
            singleView.MainView = new MainView { DataContext = new MainViewModel() };
        base.OnFrameworkInitializationCompleted();
    }
}
