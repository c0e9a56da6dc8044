/*
 * Drives the shell window headlessly through two paths: a login against ApiStubHost, whose licence
 * check refuses, and a session opened directly through ShellAsync with three enabled modules. The
 * first test fills the named login fields, clicks Connexion and waits for the error text. The
 * second reads the sidebar category labels, then opens one module by its menu button and another
 * by key, checking the GenericModuleView title each time.
 */
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Headless.XUnit;
using CyreNex.Client.App.Views;
using CyreNex.Client.App.Views.Modules;
using CyreNex.Shared.Modules;
using Xunit;
using static CyreNex.Client.Tests.Session;

namespace CyreNex.Client.Tests;

public class ShellTests
{
    [AvaloniaFact]
    public async Task Login_refused_by_the_licence_shows_the_server_error_and_stays_on_login()
    {
        var shell = new ShellWindow();
        shell.Show();
        // The server field gets the stub host's address, so the login request goes there; its
        // licence check refuses, which is what the assertions below expect.
        Named<TextBox>(shell, "Serveur").Text = await StubAsync();
        Named<TextBox>(shell, "CleLicence").Text = "ABCD-EFGH-IJKL-MNOP";
        Named<TextBox>(shell, "Courriel").Text = "moi@entreprise.ca";
        Named<TextBox>(shell, "MotDePasse").Text = "motdepasse";
        Click(Named<Button>(shell, "Connexion"));

        var erreur = Named<TextBlock>(shell, "ErreurConnexion");
        await Until(() => erreur.IsVisible);
        Assert.StartsWith("Licence refusée", erreur.Text);
        // No GenericModuleView in the logical tree shows that the shell stayed on the login view
        // after the refusal.
        Assert.Empty(shell.GetLogicalDescendants().OfType<GenericModuleView>());
    }

    [AvaloniaFact]
    public async Task Session_lists_enabled_modules_by_category_and_opens_the_generic_view()
    {
        var shell = await ShellAsync(ModuleId.Calendar, ModuleId.Budgeting, ModuleId.Customers);

        var categories = shell.GetLogicalDescendants().OfType<TextBlock>().Where(t => t.Classes.Contains("label")).Select(t => t.Text).ToList();
        // Only the first three labels are compared: with these three modules enabled, the sidebar
        // shows these category headings in this order.
        Assert.Equal(new[] { "★ Quotidien", "Communications", "Pilotage" }, categories.Take(3));

        Click(Find<Button>(shell, b => b.Content as string == "📈  Budgets"));
        var vue = Find<GenericModuleView>(shell);
        Assert.Equal("Budgets", Named<TextBlock>(vue, "TitleText").Text);
        Assert.NotEmpty(Assert.IsType<List<string>>(Named<ItemsControl>(vue, "FeaturesList").ItemsSource));

        // Navigating by key replaces the module view, so the view is looked up again with Find
        // rather than reusing the earlier one.
        shell.NavigateToModuleByKey("Calendar");
        Assert.Equal("Calendrier", Named<TextBlock>(Find<GenericModuleView>(shell), "TitleText").Text);
    }
}
