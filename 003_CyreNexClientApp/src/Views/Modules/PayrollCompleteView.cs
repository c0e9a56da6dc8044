/*
 * Asks for an employee's social insurance number in a modal dialog and sends it to the tenant
 * payroll API. The dialog's controls are built inline, then fetched back by child position so the
 * cancel and confirm handlers can be attached. Confirming strips non-digits, requires exactly
 * nine, PUTs the number, and on success closes the dialog and shows a toast with the "sin" value
 * from the response.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

public sealed partial class PayrollCompleteView : UserControl
{
    private sealed partial record StubRow;

    // ---------- NAS ----------

    private async Task SetSinAsync(EmployeeInfo emp)
    {
        // Returns without opening the dialog while the view's _busy flag is set.
        if (_busy) return;
        var dlg = new Window
        {
            Title = "Entrer le NAS",
            Width = 360,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CanResize = false,
            Content = new StackPanel
            {
                Margin = new Thickness(24, 20, 24, 20),
                Spacing = 14,
                Children =
                {
                    new TextBlock { Text = $"Numéro d'assurance sociale de {emp.FullName}", FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap },
                    new TextBlock { Text = "Saisissez exactement 9 chiffres (espaces et tirets ignorés). Le NAS est chiffré dans le coffre-fort, il ne s'affiche jamais en clair.", TextWrapping = TextWrapping.Wrap, FontSize = 12 },
                    new TextBox { Watermark = "NAS (9 chiffres)", Width = 200 },
                    new TextBlock { Foreground = Brushes.Firebrick, TextWrapping = TextWrapping.Wrap },
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Children =
                        {
                            new Button { Content = "Annuler", Classes = { "stat-button" } },
                            new Button { Content = "Définir", Classes = { "stat-button", "primary-button" }, Width = 110 }
                        }
                    }
                }
            }
        };
        // These casts depend on the child order of the StackPanel above: index 2 is the input, 3
        // the error text, 4 the button row. Reordering the children breaks them.
        var box = (TextBox)((StackPanel)dlg.Content).Children[2]!;
        var error = (TextBlock)((StackPanel)dlg.Content).Children[3]!;
        var btns = (StackPanel)((StackPanel)dlg.Content).Children[4]!;
        var cancel = (Button)btns.Children[0]!;
        var ok = (Button)btns.Children[1]!;
        cancel.Click += (_, _) => dlg.Close();
        ok.Click += async (_, _) =>
        {
            error.Text = "";
            // Keeps only digit characters, so "123-456 789" becomes "123456789". Null text is
            // treated as empty.
            var nas = new string((box.Text ?? "").Where(char.IsDigit).ToArray());
            // Anything other than exactly nine digits keeps the dialog open with an error, and no
            // request is sent.
            if (nas.Length != 9) { error.Text = "Le NAS doit contenir 9 chiffres."; box.Focus(); return; }
            // Disabled during the request so repeated clicks cannot send duplicate PUTs. The
            // finally block re-enables it on every path, including failures.
            ok.IsEnabled = false;
            try
            {
                using var http = NewHttp();
                var resp = await http.PutAsJsonAsync(
                    $"{ApiBase()}/api/tenant/payroll/employees/{emp.Id}/sin",
                    new { sin = nas });
                // A non-success status leaves the dialog open with the described error so the user
                // can retry.
                if (!resp.IsSuccessStatusCode) { error.Text = await PaieCommun.DecrireAsync(resp); return; }
                var body = await resp.Content.ReadFromJsonAsync<JsonElement>();
                var masked = Str(body, "sin");
                // Clears the entered number from the text box before the dialog closes.
                box.Text = "";
                dlg.Close();
                ToastService.Success($"✓ NAS de {emp.FullName} enregistré ({masked}).");
            }
            catch (Exception ex) { error.Text = PaieCommun.Decrire(ex); }
            finally { ok.IsEnabled = true; }
        };
        // Shown modally over the view's window. The method completes when the dialog closes.
        await dlg.ShowDialog(Window());
    }
}
