/*
 * Headless Avalonia UI tests that drive the mobile view and its view model through shared harness
 * helpers, setting control text, pressing buttons and tapping labels, then polling with Until
 * until asynchronous screen or list changes show up. The tests cover a refused login, module-based
 * navigation and customer search.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Xunit;
using static CyreNex.Mobile.Tests.MobileHarness;

namespace CyreNex.Mobile.Tests;

public class SessionTests
{
    [AvaloniaFact]
    public async Task Login_is_refused_by_the_licence_check_and_stays_on_the_login_screen()
    {
        var (view, vm, stub) = await OpenAsync();
        view.Get<TextBox>("LoginServerBox").Text = stub;
        view.Get<TextBox>("LoginLicenseBox").Text = "ABCD-EFGH";
        view.Get<TextBox>("LoginEmailBox").Text = "a@b.ca";
        view.Get<TextBox>("LoginPasswordBox").Text = "secret";
        view.Get<Button>("LoginBtn").Press();
        // Waits for the refusal text to appear before checking the flag, so the assertion runs
        // only after the login attempt has finished.
        await Until(() => view.Get<TextBlock>("LoginStatusText").Text?.Contains("Licence refusée") == true, "refus");
        Assert.True(vm.IsLoginActive);
    }

    [AvaloniaFact]
    public async Task Session_opens_the_dashboard_with_tab_bar_and_the_enabled_modules_menu()
    {
        // Only Customers and Calendar are enabled, so the menu should list Clients but leave
        // Facturation out.
        var (view, vm, _) = await SessionAsync(null, "Customers", "Calendar");
        Assert.False(vm.IsLoginActive);
        Assert.Equal("dashboard", vm.CurrentScreen);
        view.Tap("Plus");
        Assert.True(vm.IsMoreActive);
        var menu = view.Get<StackPanel>("DynamicModulesPanel").Text();
        Assert.Contains("Clients", menu);
        Assert.DoesNotContain("Facturation", menu);
        view.Tap("📅 Calendrier");
        await Until(() => vm.CurrentScreen == "calendar", "calendrier");
        view.Tap("Clients");
        Assert.True(vm.IsCustomersActive);
    }

    [AvaloniaFact]
    public async Task Customers_tab_lists_and_searches_customers()
    {
        // The seed callback adds two customers to the session's data.
        var (view, vm, _) = await SessionAsync(s =>
        {
            Seed(s, "customers", new { name = "Plomberie Tremblay", email = "info@tremblay.ca", city = "Laval" });
            Seed(s, "customers", new { name = "Café Gagnon", city = "Québec" });
        });
        view.Tap("Clients");
        var list = view.Get<StackPanel>("CustomersList");
        await Until(() => list.Text().Contains("Café Gagnon"), "liste");
        view.Get<TextBox>("CustomerSearchBox").Text = "laval";
        // The lowercase query "laval" matches only the city field of Plomberie Tremblay, so it
        // should hide Café Gagnon and keep Tremblay listed.
        await Until(() => !list.Text().Contains("Café Gagnon"), "filtre");
        Assert.Contains("Plomberie Tremblay", list.Text());
    }
}
