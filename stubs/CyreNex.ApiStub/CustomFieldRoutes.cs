using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.ApiStub;

/// <summary>
/// Champs personnalisés : les définitions sont la ressource « custom-fields » (entity, label, fieldType, options,
/// helpText, isRequired) ; les valeurs, « custom-fields/values » (definitionId, entityId, value).
/// </summary>
public static class CustomFieldRoutes
{
    private static readonly JsonSerializerOptions Lecture = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };

    public static void MapCustomFieldRoutes(this WebApplication app, ResourceStore store)
    {
        // Each definition of the entity, with this document's value (null when none is stored).
        app.MapGet("/api/tenant/custom-fields/values", (string entity, Guid entityId) =>
        {
            var valeurs = Valeurs(store, entityId);
            return Results.Ok(store.List("custom-fields").OfType<JsonObject>().Where(d => Entite(d["entity"]) == Entite(JsonValue.Create(entity)))
                .Select(d => new
                {
                    definitionId = (string?)d["id"], label = (string?)d["label"] ?? "", fieldType = d["fieldType"]?.DeepClone(),
                    options = (string?)d["options"], helpText = (string?)d["helpText"], isRequired = (bool?)d["isRequired"] ?? false,
                    value = (string?)valeurs.FirstOrDefault(v => (string?)v["definitionId"] == (string?)d["id"])?["value"],
                }));
        });
        // Replaces the stored value of each definition sent for this document.
        app.MapPut("/api/tenant/custom-fields/values/bulk", (JsonObject corps) =>
        {
            if (!Guid.TryParse((string?)corps["entityId"], out var entityId))
                return Results.Json(new { error = "Le document des champs est requis." }, statusCode: StatusCodes.Status400BadRequest);
            var envoyees = (corps["values"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
            foreach (var v in Valeurs(store, entityId).Where(v => envoyees.Any(e => (string?)e["definitionId"] == (string?)v["definitionId"])))
                store.Remove("custom-fields/values", Guid.Parse((string)v["id"]!));
            foreach (var e in envoyees)
                store.Add("custom-fields/values", new JsonObject { ["definitionId"] = (string?)e["definitionId"], ["entityId"] = entityId.ToString(), ["value"] = e["value"]?.DeepClone() });
            return Results.Ok(new { saved = envoyees.Count });
        });
    }

    private static List<JsonObject> Valeurs(ResourceStore store, Guid entityId) =>
        store.List("custom-fields/values").OfType<JsonObject>().Where(v => (string?)v["entityId"] == entityId.ToString()).ToList();

    /// <summary>L'entité d'une définition ou de la requête, par son nom ou son numéro.</summary>
    private static CustomFieldEntity? Entite(JsonNode? n)
    {
        try { return n?.Deserialize<CustomFieldEntity>(Lecture); }
        catch (JsonException) { return int.TryParse((string?)n, out var i) ? (CustomFieldEntity)i : null; }
    }
}
