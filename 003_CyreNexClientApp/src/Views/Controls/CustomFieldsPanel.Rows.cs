using System.Text.Json;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Controls;

/// <summary>Un champ personnalisé d'un document et sa valeur, tel que l'API le donne (custom-fields/values).</summary>
public sealed record CustomFieldRow
{
    public Guid DefinitionId { get; init; }
    public string Label { get; init; } = "";
    public CustomFieldType FieldType { get; init; }
    public string? Options { get; init; }
    public string? HelpText { get; init; }
    public bool IsRequired { get; init; }
    public string? Value { get; init; }
}

public partial class CustomFieldsPanel
{
    /// <summary>Type d'entité par son nom (« Customer », « Vendor »…), comme l'API l'attend.</summary>
    public string EntityType
    {
        get => EntityName();
        set => _entityType = (int)Enum.Parse<CustomFieldEntity>(value, ignoreCase: true);
    }

    /// <summary>Les champs affichés avec leur valeur saisie ; les donner affiche ces champs à la place.</summary>
    public IEnumerable<CustomFieldRow> Rows
    {
        get => _fields.Select(f => f.Source with { Value = f.GetValue() }).ToList();
        set
        {
            FieldsHost.Children.Clear();
            _fields.Clear();
            foreach (var r in value)
            {
                var row = BuildFieldRow(JsonSerializer.SerializeToElement(r, TenantApiClient.Json));
                if (row is null) continue;
                _fields.Add(row);
                FieldsHost.Children.Add(row.Container);
            }
            SaveBtn.IsVisible = _fields.Count > 0;
            EmptyText.IsVisible = _fields.Count == 0;
        }
    }
}
