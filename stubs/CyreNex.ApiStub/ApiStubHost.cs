using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using CyreNex.Shared.Auth;
using CyreNex.Shared.Licensing;
using CyreNex.Shared.Modules;

namespace CyreNex.ApiStub;

/// <summary>What one running stand-in holds: the resource store and the billing state.</summary>
public sealed class StubState
{
    public ResourceStore Store { get; } = new();

    /// <summary>Modules the tenant has enabled (server ids, e.g. "Invoicing"). Empty by default.</summary>
    public HashSet<string> EnabledModules { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Whether the tenant's subscriptions are paid. False by default.</summary>
    public bool Paid { get; set; }
}

/// <summary>Builds the stand-in, starts it in-process, and lets a test set its billing state and seed data.</summary>
public static class ApiStubHost
{
    private static readonly ConcurrentDictionary<string, StubState> Running = new();

    /// <summary>Starts a new stand-in on http://127.0.0.1 with a free port; returns its base address (no trailing slash).</summary>
    public static async Task<string> StartAsync()
    {
        var state = new StubState();
        var app = Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning" }, state);
        await app.StartAsync();
        var address = app.Urls.First().TrimEnd('/');
        Running[address] = state;
        return address;
    }

    /// <summary>Test call: enables these modules (server ids) for the stand-in at that address.</summary>
    public static void EnableModules(string baseAddress, params string[] moduleIds)
    {
        var state = Running[baseAddress];
        lock (state) state.EnabledModules.UnionWith(moduleIds);
    }

    /// <summary>Test call: disables these modules (server ids) again for the stand-in at that address.</summary>
    public static void DisableModules(string baseAddress, params string[] moduleIds)
    {
        var state = Running[baseAddress];
        lock (state) state.EnabledModules.ExceptWith(moduleIds);
    }

    /// <summary>Test call: marks the subscriptions of the stand-in at that address paid (or unpaid).</summary>
    public static void SetPaid(string baseAddress, bool paid)
    {
        var state = Running[baseAddress];
        lock (state) state.Paid = paid;
    }

    /// <summary>Test call: the online-payment provider reports that request paid (PaymentsRoutes.Paid).</summary>
    public static void MarkOnlinePaymentPaid(string baseAddress, Guid requestId) => PaymentsRoutes.Paid(Running[baseAddress].Store, requestId);

    /// <summary>Test call: puts an object into a resource (e.g. "customers") as a POST would; returns its new id.</summary>
    public static Guid Seed(string baseAddress, string resource, object item) =>
        Running[baseAddress].Store.Add(resource, JsonSerializer.SerializeToNode(item, Json)!.AsObject());

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>The one app builder, for the program and for the in-process start.</summary>
    public static WebApplication Build(string[] args, StubState state)
    {
        var builder = WebApplication.CreateBuilder(args);
        var app = builder.Build();

        // Login: the licence check stands in for the licence server and refuses every key, email and password.
        app.MapPost("/api/auth/login", (LoginRequest request) =>
            Results.Json(new { error = "Licence refusée : la clé de licence n'a pas pu être validée par le serveur de licences." },
                statusCode: StatusCodes.Status403Forbidden));

        // Billing: answered from the in-process state only.
        app.MapGet("/api/tenant/me/modules", () =>
        {
            string[] enabled;
            lock (state) enabled = state.EnabledModules.ToArray();
            return Results.Ok(new { enabledModules = enabled, totalAvailable = Enum.GetValues<ModuleId>().Length, count = enabled.Length });
        });
        app.MapPost("/api/tenant/modules/subscribe", (SubscribeRequest request) =>
        {
            lock (state)
            {
                if (!state.Paid)
                    return Results.Json(new { error = "Paiement requis : aucun mode de paiement valide n'est enregistré pour ce compte." },
                        statusCode: StatusCodes.Status402PaymentRequired);
                var package = ModulePackageCatalog.Packages.FirstOrDefault(p => p.Slug == request.ModuleSlug);
                if (package is null) state.EnabledModules.Add(request.ModuleSlug);
                else state.EnabledModules.UnionWith(package.Modules.Select(m => m.ToString()));
                return Results.Ok(new { moduleSlug = request.ModuleSlug, isSubscribed = true });
            }
        });

        // Computed routes of the mobile app (MobileRoutes.cs).
        app.MapMobileRoutes(state);
        app.MapContactsRoutes(state);
        app.MapPurchasingRoutes(state.Store);
        app.MapAdminRoutes(state);

        // Generic store: /api/tenant/{resource}[/{id}], the resource may be nested (vendors/{id}/bills).
        var store = state.Store;
        app.MapPayrollRoutes(store);
        app.MapInvoicingRoutes(store);
        app.MapQuotesRoutes(store);
        app.MapCustomFieldRoutes(store);
        app.MapRestaurantRoutes(store);
        app.MapSalonRoutes(store);
        app.MapPaymentsRoutes(store);
        app.MapForgeronRoutes(state);
        app.MapVerticalsRoutes(store);
        app.MapMarketingRoutes(store);
        app.MapGet("/api/tenant/{**path}", (string path) =>
        {
            var (resource, id) = Split(path);
            if (id is null) return Results.Ok(store.List(resource));
            var item = store.Get(resource, id.Value);
            return item is null ? NotFound(resource) : Results.Ok(item);
        });
        app.MapPost("/api/tenant/{**path}", (string path, JsonObject body) =>
        {
            var (resource, _) = Split(path);
            store.Add(resource, body);
            return Results.Created($"/api/tenant/{resource}/{body["id"]}", body);
        });
        app.MapPut("/api/tenant/{**path}", (string path, JsonObject body) =>
        {
            var (resource, id) = Split(path);
            return id is not null && store.Replace(resource, id.Value, body) ? Results.Ok(body) : NotFound(resource);
        });
        app.MapDelete("/api/tenant/{**path}", (string path) =>
        {
            var (resource, id) = Split(path);
            return id is not null && store.Remove(resource, id.Value) ? Results.NoContent() : NotFound(resource);
        });

        app.MapFinanceRoutes(store);
        app.MapFallback(() => Results.Json(new { error = "Route inconnue du serveur." }, statusCode: StatusCodes.Status404NotFound));
        return app;
    }

    private static IResult NotFound(string resource) =>
        Results.Json(new { error = $"Élément introuvable dans « {resource} »." }, statusCode: StatusCodes.Status404NotFound);

    /// <summary>The last segment is the id when it parses as a Guid; the rest is the resource.</summary>
    private static (string Resource, Guid? Id) Split(string path)
    {
        var trimmed = path.Trim('/').ToLowerInvariant();
        var cut = trimmed.LastIndexOf('/');
        return cut > 0 && Guid.TryParse(trimmed[(cut + 1)..], out var id)
            ? (trimmed[..cut], id)
            : (trimmed, null);
    }

    private sealed record SubscribeRequest(string ModuleSlug);
}
