/*
 * Builds the campaign edit window. Each edited value gets a labelled input, pre-filled from the
 * source campaign, and the inputs are stacked above an error line and the Cancel and Save buttons.
 * The type and status dropdowns are filled from two French label tables. The public Libelle
 * overloads read the same tables, so list rows and the dialog use the same wording. Amounts are
 * shown in fr-CA format, and zero is left blank. The constructor keeps the API client and the
 * source campaign in fields and wires the buttons to OnSave and OnCancel.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Construction de la boîte : un champ par donnée éditée, pré-rempli depuis la campagne source.</summary>
internal sealed partial class CampaignEditDialog
{
    /// <summary>
    /// Kept as a field, unlike the Cancel button, so the class can still reach it after
    /// construction.
    /// </summary>
    private readonly Button _saveButton;

    public CampaignEditDialog(TenantApiClient api, Campaign source)
    {
        _api = api;
        _source = source;
        // A campaign whose Id is Guid.Empty is treated as new and gets the creation title; any
        // other Id means an existing campaign is being edited.
        Title = source.Id == Guid.Empty ? "Nouvelle campagne" : "Modifier la campagne";
        Width = 520;
        // Width is fixed at 520 while the height follows the stacked fields.
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        _nameBox = new TextBox { Name = "NameBox", Text = source.Name, MaxLength = 200 };
        // Choix preselects the entry whose key equals the campaign's current value; if no key
        // matches, nothing is selected.
        _typeCombo = Choix(TypeFr, source.Type);
        _statusCombo = Choix(StatutFr, source.Status);
        _startPicker = new DatePicker { SelectedDate = source.StartDate };
        _endPicker = new DatePicker { SelectedDate = source.EndDate };
        // A zero amount shows as an empty box rather than "0", through Montant.
        _budgetBox = new TextBox { Name = "BudgetBox", Text = Montant(source.Budget) };
        _costBox = new TextBox { Name = "CostBox", Text = Montant(source.ActualCost) };
        // Sits between the fields and the buttons and stays empty until an error is written to it.
        _error = new TextBlock { Name = "ErrorText", Foreground = Brushes.Firebrick, TextWrapping = TextWrapping.Wrap };
        _saveButton = new Button { Content = "Enregistrer", Classes = { "primary" } };
        _saveButton.Click += OnSave;
        var annuler = new Button { Content = "Annuler", Classes = { "ghost" } };
        annuler.Click += OnCancel;

        Content = new StackPanel
        {
            Margin = new Thickness(24, 18),
            Spacing = 8,
            Children =
            {
                Champ("Nom de la campagne", _nameBox),
                Champ("Type", _typeCombo),
                Champ("Statut", _statusCombo),
                Champ("Début", _startPicker),
                Champ("Fin", _endPicker),
                Champ("Budget ($)", _budgetBox),
                Champ("Coût réel ($)", _costBox),
                _error,
                new StackPanel
                {
                    Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right,
                    Children = { annuler, _saveButton },
                },
            },
        };
    }

    private static readonly Dictionary<CampaignType, string> TypeFr = new()
    {
        [CampaignType.Email] = "Courriel", [CampaignType.Social] = "Réseaux sociaux", [CampaignType.Print] = "Imprimé",
        [CampaignType.Event] = "Événement", [CampaignType.Ad] = "Publicité", [CampaignType.Other] = "Autre",
    };

    private static readonly Dictionary<CampaignStatus, string> StatutFr = new()
    {
        [CampaignStatus.Draft] = "Brouillon", [CampaignStatus.Scheduled] = "Planifiée", [CampaignStatus.Running] = "En cours",
        [CampaignStatus.Completed] = "Terminée", [CampaignStatus.Cancelled] = "Annulée",
    };

    /// <summary>
    /// Falls back to the enum name for a value missing from the table, so an unlisted member still
    /// gets a label.
    /// </summary>
    public static string Libelle(CampaignType t) => TypeFr.GetValueOrDefault(t, t.ToString());

    public static string Libelle(CampaignStatus s) => StatutFr.GetValueOrDefault(s, s.ToString());

    /// <summary>
    /// Items follow the dictionary's enumeration order, with the label as Content and the enum
    /// value as Tag. SelectedIndex points at the item just added when its value matches, and stays
    /// at -1 when none does.
    /// </summary>
    private static ComboBox Choix<T>(Dictionary<T, string> libelles, T actuel) where T : notnull
    {
        var combo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var (valeur, libelle) in libelles)
        {
            combo.Items.Add(new ComboBoxItem { Content = libelle, Tag = valeur });
            if (valeur.Equals(actuel)) combo.SelectedIndex = combo.Items.Count - 1;
        }
        return combo;
    }

    /// <summary>
    /// Uses fr-CA with no group separator: 1234.50m gives "1234,5" and 1234m gives "1234", while 0m
    /// gives an empty string.
    /// </summary>
    private static string Montant(decimal m) => m == 0m ? "" : m.ToString("0.##", CultureInfo.GetCultureInfo("fr-CA"));

    /// <summary>
    /// Puts the label above its input, 4 px apart.
    /// </summary>
    private static StackPanel Champ(string libelle, Control saisie) =>
        new() { Spacing = 4, Children = { new TextBlock { Text = libelle, Classes = { "label" } }, saisie } };
}
