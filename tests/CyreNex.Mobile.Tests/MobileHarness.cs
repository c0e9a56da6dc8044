using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;
using CyreNex.ApiStub;
using CyreNex.Mobile;
using CyreNex.Mobile.Services;
using CyreNex.Mobile.ViewModels;
using CyreNex.Mobile.Views;
using CyreNex.Shared.Auth;
using CyreNex.Shared.Licensing;
using CyreNex.Shared.Modules;

[assembly: AvaloniaTestApplication(typeof(CyreNex.Mobile.Tests.MobileHarness))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyreNex.Mobile.Tests;

/// <summary>Runs the real App headless; each test gets a fresh in-process stand-in and a MainView behind the login.</summary>
public static class MobileHarness
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>The app's files (cache, drafts, templates, credentials) go to a temporary folder.</summary>
    [ModuleInitializer]
    internal static void IsolateAppData()
    {
        var dir = Path.Combine(Path.GetTempPath(), "cyrenex-mobile-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        Environment.SetEnvironmentVariable("HOME", dir);
    }

    public static string DataDir => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

    /// <summary>A MainView in a window, not yet logged in, pointed at a new stand-in.</summary>
    public static async Task<(MainView View, MainViewModel Vm, string Stub)> OpenAsync()
    {
        var stub = await ApiStubHost.StartAsync();
        var vm = new MainViewModel();
        var view = new MainView { DataContext = vm };
        new Window { Content = view, Width = 420, Height = 820 }.Show();
        MobileApiClient.BaseUrl = stub;
        ModuleCatalog.ClearCache();
        return (view, vm, stub);
    }

    /// <summary>Enters the session the way a server's yes does: with a LoginResponse built here.</summary>
    public static async Task<(MainView View, MainViewModel Vm, string Stub)> SessionAsync(Action<string>? seed = null, params string[] modules)
    {
        var (view, vm, stub) = await OpenAsync();
        ApiStubHost.EnableModules(stub, modules);
        seed?.Invoke(stub);
        await view.EnterSessionAsync(Response());
        return (view, vm, stub);
    }

    /// <summary>The server's yes, built by the test (the stand-in's licence check always refuses).</summary>
    public static LoginResponse Response() => new("jeton-test", DateTime.UtcNow.AddHours(1), Guid.NewGuid(), "Atelier Test",
        LicenseTier.Pro, Array.Empty<ModuleId>(), new UserInfo(Guid.NewGuid(), "test@atelier.ca", new[] { "Owner" }));

    public static T Get<T>(this MainView view, string name) where T : Control => view.FindControl<T>(name)!;

    /// <summary>A money text with its narrow / non-breaking spaces made plain.</summary>
    public static string Money(this MainView view, string name) =>
        (view.Get<TextBlock>(name).Text ?? "").Replace('\u00A0', ' ').Replace('\u202F', ' ');

    public static void Press(this Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>Clicks the first visible button whose caption (or a text inside it) starts with <paramref name="text"/>.</summary>
    public static void Tap(this MainView view, string text) =>
        view.GetLogicalDescendantsAndSelf().OfType<Button>().First(b => Shown(b) &&
            (b.Content is string s ? s.StartsWith(text) : b.GetLogicalDescendantsAndSelf().OfType<TextBlock>().Any(t => t.Text == text))).Press();

    /// <summary>Every text shown in a panel (TextBlocks and button captions), joined.</summary>
    public static string Text(this Control panel) => string.Join(" | ",
        panel.GetLogicalDescendantsAndSelf().Select(c => c switch { TextBlock t => t.Text, Button { Content: string s } => s, _ => null }).Where(t => t is not null));

    /// <summary>Visible with every logical parent (screens not yet laid out have no visual parent).</summary>
    private static bool Shown(Control c) =>
        c.IsVisible && (Avalonia.LogicalTree.LogicalExtensions.GetLogicalParent(c) is not Control p || Shown(p));

    public static List<T> GetLogicalDescendantsOf<T>(this Control c) => c.GetLogicalDescendantsAndSelf().OfType<T>().ToList();

    private static IEnumerable<Control> GetLogicalDescendantsAndSelf(this Control c) =>
        new[] { c }.Concat(Avalonia.LogicalTree.LogicalExtensions.GetLogicalDescendants(c).OfType<Control>());

    /// <summary>Lets the UI thread and the stand-in work until the condition holds.</summary>
    public static async Task Until(Func<bool> condition, string what)
    {
        for (int i = 0; i < 1000; i++)
        {
            Dispatcher.UIThread.RunJobs();
            if (condition()) return;
            await Task.Delay(10);
        }
        throw new TimeoutException("Jamais atteint : " + what);
    }

    public static Guid Seed(string stub, string resource, object item) => ApiStubHost.Seed(stub, resource, item);

    /// <summary>Selects the picker item whose caption starts with the text.</summary>
    public static void Pick(this ComboBox box, string text) =>
        box.SelectedItem = box.Items.OfType<ComboBoxItem>().First(i => i.Content is string s && s.StartsWith(text));
}
