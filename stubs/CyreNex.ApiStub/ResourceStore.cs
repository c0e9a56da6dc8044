using System.Text.Json.Nodes;

namespace CyreNex.ApiStub;

/// <summary>Thread-safe in-memory store of JSON objects, one list per resource path.</summary>
public sealed class ResourceStore
{
    private readonly Dictionary<string, List<JsonObject>> _resources = new();
    private readonly object _gate = new();

    public JsonArray List(string resource)
    {
        lock (_gate)
            return new JsonArray(Items(resource).Select(o => (JsonNode)o.DeepClone()).ToArray());
    }

    public JsonObject? Get(string resource, Guid id)
    {
        lock (_gate)
            return Find(resource, id)?.DeepClone().AsObject();
    }

    /// <summary>Keeps the object under a new Guid <c>id</c> (set on the given object too) and returns that id.</summary>
    public Guid Add(string resource, JsonObject item)
    {
        var id = Guid.NewGuid();
        SetId(item, id);
        lock (_gate) Items(resource).Add(item.DeepClone().AsObject());
        return id;
    }

    /// <summary>Replaces the stored object, keeping its id; false when the id is unknown.</summary>
    public bool Replace(string resource, Guid id, JsonObject item)
    {
        SetId(item, id);
        lock (_gate)
        {
            var list = Items(resource);
            var index = list.FindIndex(o => IdOf(o) == id);
            if (index < 0) return false;
            list[index] = item.DeepClone().AsObject();
            return true;
        }
    }

    public bool Remove(string resource, Guid id)
    {
        lock (_gate) return Items(resource).RemoveAll(o => IdOf(o) == id) > 0;
    }

    private List<JsonObject> Items(string resource) =>
        _resources.TryGetValue(resource, out var list) ? list : _resources[resource] = new List<JsonObject>();

    private JsonObject? Find(string resource, Guid id) => Items(resource).FirstOrDefault(o => IdOf(o) == id);

    private static Guid? IdOf(JsonObject o) =>
        o["id"] is JsonValue v && v.TryGetValue(out string? s) && Guid.TryParse(s, out var id) ? id : null;

    private static void SetId(JsonObject item, Guid id)
    {
        foreach (var key in item.Select(p => p.Key).Where(k => k.Equals("id", StringComparison.OrdinalIgnoreCase)).ToList())
            item.Remove(key);
        item["id"] = id.ToString();
    }
}
