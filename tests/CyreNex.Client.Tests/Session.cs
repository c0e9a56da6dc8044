using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CyreNex.ApiStub;
using CyreNex.Client.App.Views;
using CyreNex.Shared.Auth;
using CyreNex.Shared.Licensing;
using CyreNex.Shared.Modules;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(CyreNex.Client.Tests.Session))]

namespace CyreNex.Client.Tests;

/// <summary>Shared by the client tests: the headless app, the in-process stand-in, and the shell opened behind the login.</summary>
public static class Session
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<CyreNex.Client.App.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    private static readonly Lazy<Task<string>> Stub = new(ApiStubHost.StartAsync);

    /// <summary>The stand-in's address; started once for the whole test run.</summary>
    public static Task<string> StubAsync() => Stub.Value;

    /// <summary>
    /// A shown shell in a session on the stand-in: the licence always refuses, so the test builds the LoginResponse
    /// itself and hands it to the shell's own session method.
    /// </summary>
    public static async Task<ShellWindow> ShellAsync(params ModuleId[] modules)
    {
        var url = await StubAsync();
        var shell = new ShellWindow();
        shell.Show();
        shell.OuvrirSession(new LoginResponse("jeton-essai", DateTime.UtcNow.AddHours(1), Guid.NewGuid(), "Entreprise d'essai",
            LicenseTier.Pro, modules, new UserInfo(Guid.NewGuid(), "essai@cyrenex.test", ["Admin"]), IsOwner: true), url);
        return shell;
    }

    /// <summary>A session with those modules and its view of type T, once the view is in the shell window.</summary>
    public static async Task<(ShellWindow, T)> Ouvrir<T>(params ModuleId[] modules) where T : Control
    {
        var shell = await ShellAsync(modules);
        var vue = Find<T>(shell);
        await Until(() => TopLevel.GetTopLevel(vue) is not null);
        return (shell, vue);
    }

    /// <summary>The first control of type T under root (logical tree) that matches.</summary>
    public static T Find<T>(Control root, Func<T, bool>? match = null) where T : Control =>
        root.GetLogicalDescendants().OfType<T>().First(c => match is null || match(c));

    public static T Named<T>(Control root, string name) where T : Control => Find<T>(root, c => c.Name == name);

    public static void Click(Button b) => b.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));

    /// <summary>The first button whose caption is that text.</summary>
    public static Button Bouton(Control root, string texte) => Find<Button>(root, b => b.Content as string == texte);

    /// <summary>The first text box with that placeholder.</summary>
    public static TextBox Champ(Control root, string filigrane) => Find<TextBox>(root, t => t.PlaceholderText == filigrane);

    /// <summary>True when a text block under root holds that text.</summary>
    public static bool Affiche(Control root, string texte) => root.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text?.Contains(texte) == true);

    /// <summary>Clicks the first visible button (logical or visual tree) with that caption, after pending UI work.</summary>
    public static void Cliquer(Control racine, string contenu, Func<Button, bool>? choix = null)
    {
        Dispatcher.UIThread.RunJobs();
        Click(racine.GetLogicalDescendants().Concat(racine.GetVisualDescendants()).OfType<Button>()
            .First(b => b.IsVisible && b.Content as string == contenu && (choix is null || choix(b))));
    }

    /// <summary>The newest window of type T opened by the owner, once there is one.</summary>
    public static async Task<T> Dialogue<T>(Window owner) where T : Window
    {
        await Until(() => owner.OwnedWindows.OfType<T>().Any());
        return owner.OwnedWindows.OfType<T>().Last();
    }

    /// <summary>The last window opened by the owner, once there is one.</summary>
    public static async Task<Window> DialogueAsync(Window proprietaire)
    {
        await Until(() => proprietaire.OwnedWindows.Count > 0);
        return proprietaire.OwnedWindows[^1];
    }

    /// <summary>Stores a record in the stand-in; returns its id.</summary>
    public static async Task<Guid> Seed(string resource, object item) => ApiStubHost.Seed(await StubAsync(), resource, item);

    /// <summary>Waits (at most 10 s) for async handlers until the condition holds.</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 500 && !condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Assert.True(condition());
    }

    /// <summary>Waits (at most 10 s) for async handlers until the asynchronous condition (e.g. on stored data) holds.</summary>
    public static async Task Until(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 500 && !await condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Assert.True(await condition());
    }
}
