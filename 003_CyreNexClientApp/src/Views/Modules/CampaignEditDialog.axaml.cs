using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Boîte de dialogue d'édition d'une campagne CRM. Permet de renommer une
/// campagne, d'ajuster son type et son statut, les dates de déroulement, le
/// budget et de renseigner le coût réel — pour transformer un budget
/// prévisionnel en montant réellement engagé.
/// </summary>
internal sealed partial class CampaignEditDialog : Window
{
    private readonly TenantApiClient _api;
    private readonly Campaign _source;
    private readonly TextBox _nameBox;
    private readonly ComboBox _typeCombo;
    private readonly ComboBox _statusCombo;
    private readonly DatePicker _startPicker;
    private readonly DatePicker _endPicker;
    private readonly TextBox _budgetBox;
    private readonly TextBox _costBox;
    private readonly TextBlock _error;

    /// <summary>Nom final enregistré, si l'utilisateur a validé ; null sinon.</summary>
    public string? SavedName { get; private set; }

    private void Fail(string message, Control? focus = null)
    {
        _error.Text = message;
        focus?.Focus();
    }

    /// <summary>
    /// Lit le contenu d'un champ monétaire (budget ou coût réel). Vide = 0 ;
    /// sinon un nombre décimal positif ou nul doit être fourni. Retourne false
    /// — déjà notifié via <see cref="Fail"/> — si la saisie est invalide.
    /// </summary>
    private bool ReadMoney(TextBox box, string label, out decimal value)
    {
        value = 0m;
        // A blank or whitespace-only field counts as zero and is not an error.
        if (string.IsNullOrWhiteSpace(box.Text)) return true; // vide = 0
        // Accepted range is 0 up to but not including 1,000,000,000,000, so 999999999999.99 passes
        // and 1000000000000 fails.
        if (!ModuleFormParts.TryParseDecimal(box.Text, out value) || value < 0 || value >= 1_000_000_000_000m)
        {
            Fail($"{label} doit être un montant positif ou nul (ex. 500 ou 1250,75).", box);
            return false;
        }
        return true;
    }

    private async void OnSave(object? sender, RoutedEventArgs e)
    {
        // Clear any message left by an earlier attempt so only the current error shows.
        _error.Text = "";
        var name = _nameBox.Text?.Trim() ?? "";
        if (name.Length == 0) { Fail("Le nom de la campagne est requis.", _nameBox); return; }

        // Fields are checked in form order and the first failure stops the save, so only one
        // message and one focus move happen at a time.
        if (!ReadMoney(_budgetBox, "Le budget", out var budget)) return;
        if (!ReadMoney(_costBox, "Le coût réel", out var actualCost)) return;

        // Keeps only the date part, so the order check below ignores time of day.
        var start = _startPicker.SelectedDate?.Date;
        var end = _endPicker.SelectedDate?.Date;
        // The order check runs only when both dates are set; either may stay empty.
        if (start.HasValue && end.HasValue && end.Value < start.Value)
        { Fail("La date de fin ne peut pas précéder la date de début."); return; }

        // If no item is selected or its Tag is not the expected enum, the campaign keeps its
        // current value.
        var type = _source.Type;
        if ((_typeCombo.SelectedItem as ComboBoxItem)?.Tag is CampaignType t) type = t;
        var status = _source.Status;
        if ((_statusCombo.SelectedItem as ComboBoxItem)?.Tag is CampaignStatus st) status = st;

        // Fields this dialog does not edit are copied from the source so the save does not blank
        // them.
        var updated = new Campaign
        {
            Id = _source.Id,
            Name = name,
            Type = type,
            Status = status,
            StartDate = start,
            EndDate = end,
            Budget = budget,
            ActualCost = actualCost,
            TargetAudience = _source.TargetAudience,
            Reached = _source.Reached,
            Converted = _source.Converted,
            Description = _source.Description,
            OwnerEmail = _source.OwnerEmail,
            CreatedAtUtc = _source.CreatedAtUtc,
        };

        // Disabled while the request is pending so a second click cannot send it again.
        _saveButton.IsEnabled = false;
        try
        {
            await _api.SaveCampaignAsync(updated);
            // Set only after the server accepted the save; it stays null on cancel or failure.
            SavedName = name;
            Close(true);
        }
        catch (Exception ex)
        {
            _error.Text = ModuleFormParts.Friendly(ex);
            // Re-enabled only on failure so the user can correct the input and retry.
            _saveButton.IsEnabled = true;
        }
    }

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(false);
}
