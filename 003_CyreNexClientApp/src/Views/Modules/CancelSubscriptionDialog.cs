/*
 * Builds a modal confirmation window for ending a subscription, with the end date pre-filled to
 * today and an optional free-text reason. The caller shows it, then reads Confirmed, EndDate and
 * Reason once it has closed. Only the confirm button sets Confirmed, so closing with "Retour" or
 * the window frame leaves it false.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Dialogue d'annulation définitive d'un abonnement depuis l'agenda. Demande la date
/// de fin de service (défaut : aujourd'hui) et un motif facultatif. Résultat :
/// Confirmed + EndDate + Reason.
/// </summary>
public sealed partial class CancelSubscriptionDialog : Window
{
    public DatePicker EndPicker { get; }
    public TextBox ReasonBox { get; }
    /// <summary>
    /// Stays false unless the confirm click handler runs, which makes it the flag to test after the
    /// window closes.
    /// </summary>
    public bool Confirmed { get; private set; }
    /// <summary>Date de fin choisie (null si l'utilisateur a vidé le champ).</summary>
    public DateTime? EndDate => EndPicker.SelectedDate?.Date;
    /// <summary>Motif saisi (null si vide).</summary>
    public string? Reason => string.IsNullOrWhiteSpace(ReasonBox.Text) ? null : ReasonBox.Text.Trim();

    /// <summary>
    /// The subscription is read only for its Name, which appears in the heading text.
    /// </summary>
    public CancelSubscriptionDialog(Subscription sub)
    {
        EndPicker = new DatePicker();
        ReasonBox = new TextBox
        {
            PlaceholderText = "Facultatif : pourquoi le client part",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            Height = 64
        };
        ConfirmButton = new Button { Content = "Annuler l'abonnement", Classes = { "primary" }, Padding = new Thickness(18, 8) };
        BackButton = new Button { Content = "Retour", Classes = { "ghost" }, Padding = new Thickness(14, 8) };

        Title = "Annuler l'abonnement";
        Width = 520;
        Height = 380;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        // The picker holds an offset-based value, hence the conversion from today's local date.
        // EndDate turns it back into a plain date and gives null if the user clears the field.
        EndPicker.SelectedDate = ModuleFormParts.ToOffset(DateTime.Today);

        // Confirmed is set before Close, so the flag is already true when the code awaiting the
        // dialog resumes. The dialog result true or false mirrors which button was used.
        ConfirmButton.Click += (_, _) => { Confirmed = true; Close(true); };
        BackButton.Click += (_, _) => Close(false);

        var panel = new StackPanel { Margin = new Thickness(24, 18), Spacing = 12 };
        panel.Children.Add(new TextBlock
        {
            Text = $"Annuler « {sub.Name} » ?",
            FontSize = 16, FontWeight = FontWeight.Bold
        });
        panel.Children.Add(new TextBlock
        {
            Text = "Plus aucune facture ne sera créée. L'annulation est définitive (pour reprendre, "
                   + "créez un nouvel abonnement) ; les factures déjà émises et l'historique sont "
                   + "conservés. Pour seulement suspendre, utilisez plutôt la pause.",
            TextWrapping = TextWrapping.Wrap,
            Foreground = Brush.Parse("#5A6675")
        });
        panel.Children.Add(ModuleFormParts.Field("Date de fin du service", EndPicker));
        panel.Children.Add(ModuleFormParts.Field("Motif", ReasonBox));
        panel.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            HorizontalAlignment = HorizontalAlignment.Right,
            Children = { BackButton, ConfirmButton }
        });
        Content = panel;
    }
}
