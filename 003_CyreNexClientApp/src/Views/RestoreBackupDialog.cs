/*
 * Shows a modal confirmation window, built entirely in code, for restoring one backup record. The
 * backup's start time, converted to local time and written with French month names, appears in the
 * title, the warning and the check box label. Every change to the check box or the name box runs
 * Evaluer, which enables the restore button only when Valide holds. Clicking restore checks Valide
 * again before closing with the trimmed typed text; cancelling closes with null.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views;

/// <summary>
/// C48-4 — confirm dialog for restoring a backup. The user must check the
/// "I understand" box AND type the company’s legal name; either
/// alone disables the destructive button. The button itself is the third
/// confirmation step. Returns the typed name (as confirmed) on success, or
/// null when cancelled.
/// </summary>
public sealed partial class RestoreBackupDialog : Window
{
    /// <summary>
    /// Culture used by QuandLocal, so month names come out in French and "à" separates date from
    /// time.
    /// </summary>
    public static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    public CheckBox ConfirmCheck { get; }
    public TextBox NameBox { get; }
    public TextBlock WarningText { get; }

    private readonly string _legalName;

    /// <summary>
    /// SpecifyKind relabels the value as UTC without shifting its ticks, so any Kind is read as UTC
    /// before ToLocalTime converts it to the machine's zone.
    /// </summary>
    public static string QuandLocal(DateTime utc) =>
        DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime().ToString("d MMMM yyyy 'à' HH:mm", Fr);

    public static string TexteAvertissement(string legalName, DateTime dumpUtc) =>
        $"Cette action remplace TOUTES les données actuelles de {legalName} par celles de la sauvegarde du {QuandLocal(dumpUtc)}. " +
        "Tout ce qui a été saisi après cette date sera perdu : factures, clients, écritures, paie, courriels… " +
        "Une copie de sécurité de l'état actuel est prise automatiquement juste avant et apparaîtra dans l'historique (« Avant restauration »). " +
        "Les utilisateurs connectés seront interrompus une à deux minutes. Durée habituelle : moins de 3 minutes.";

    /// <summary>
    /// Parameterless path: passes a record stamped with the current UTC time and the name
    /// "Entreprise", which then becomes the name the user must type.
    /// </summary>
    public RestoreBackupDialog() : this(new BackupRecordDto(Guid.Empty, "Manual", "Completed", "", 0, "", true, DateTime.UtcNow, null, null, null, null, null, null, true), "Entreprise") { }

    public RestoreBackupDialog(BackupRecordDto rec, string legalName)
    {
        ConfirmCheck = new CheckBox();
        NameBox = new TextBox();
        RestoreButton = new Button();
        CancelButton = new Button();
        WarningText = new TextBlock();
        // A null name becomes empty, and Valide rejects a blank name, so the restore button can
        // then never be enabled.
        _legalName = legalName ?? "";
        Title = "Restaurer une sauvegarde";
        Width = 600;
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Background = Brushes.White;

        var when = QuandLocal(rec.StartedAtUtc);
        var panel = new StackPanel { Margin = new Thickness(26, 22), Spacing = 14 };

        panel.Children.Add(new TextBlock
        {
            Text = $"Restaurer la sauvegarde du {when}",
            FontSize = 18, FontWeight = FontWeight.Bold,
            Foreground = Brush.Parse("#0F2A47"),
            TextWrapping = TextWrapping.Wrap,
        });

        var warning = new Border
        {
            Background = Brush.Parse("#FDECEA"), BorderBrush = Brush.Parse("#C0392B"),
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14, 12),
        };
        // Uses the same start time as the title, so the date in the warning and the date the user
        // confirms are identical.
        WarningText.Text = TexteAvertissement(_legalName, rec.StartedAtUtc);
        WarningText.TextWrapping = TextWrapping.Wrap;
        WarningText.FontSize = 13;
        WarningText.Foreground = Brush.Parse("#7B1E14");
        warning.Child = WarningText;
        panel.Children.Add(warning);

        ConfirmCheck.Content = new TextBlock
        {
            Text = $"Je comprends que les données saisies après le {when} seront perdues",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13,
            Foreground = Brush.Parse("#0F2A47"),
            MaxWidth = 500
        };
        panel.Children.Add(ConfirmCheck);

        panel.Children.Add(new TextBlock
        {
            Text = $"Pour confirmer, tapez le nom légal de l'entreprise : {_legalName}",
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap,
            Foreground = Brush.Parse("#0F2A47"),
        });
        NameBox.PlaceholderText = _legalName;
        panel.Children.Add(NameBox);

        RestoreButton.Content = "Restaurer maintenant";
        RestoreButton.Padding = new Thickness(18, 9);
        RestoreButton.Background = Brush.Parse("#C0392B");
        RestoreButton.Foreground = Brushes.White;
        RestoreButton.FontWeight = FontWeight.SemiBold;
        // Starts disabled; only Evaluer, run from the two change handlers below, can turn it on.
        RestoreButton.IsEnabled = false;

        CancelButton.Content = "Annuler";
        CancelButton.Padding = new Thickness(18, 9);

        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 10,
            Margin = new Thickness(0, 6, 0, 0)
        };
        row.Children.Add(CancelButton);
        row.Children.Add(RestoreButton);
        panel.Children.Add(row);

        Content = panel;

        ConfirmCheck.IsCheckedChanged += (_, _) => Evaluer();
        NameBox.TextChanged += (_, _) => Evaluer();
        CancelButton.Click += (_, _) => Close(null);
        // Valide is re-checked on click. The returned string is the user's own trimmed text, so
        // "acme inc" confirms "ACME Inc" and is returned in that lower-case form.
        RestoreButton.Click += (_, _) => { if (Valide()) Close(NameBox.Text.Trim()); };
    }

    /// <summary>
    /// All three must hold: box explicitly checked (null or false fails), a non-blank legal name,
    /// and a case-insensitive ordinal match after trimming both sides, so "  Acme Inc " matches
    /// "acme inc". When true, NameBox.Text cannot be null, which is why the click handler can call
    /// Trim on it directly.
    /// </summary>
    private bool Valide() =>
        ConfirmCheck.IsChecked == true &&
        !string.IsNullOrWhiteSpace(_legalName) &&
        string.Equals((NameBox.Text ?? "").Trim(), _legalName.Trim(), StringComparison.OrdinalIgnoreCase);

    private void Evaluer() => RestoreButton.IsEnabled = Valide();
}
