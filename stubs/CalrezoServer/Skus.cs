// Part of the stand-in Calrezo API (see Program.cs): SKUs, keyed by iv_id and branch_iv_id.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace CalrezoServer;

public sealed partial class Store
{
    /// <summary>The tenant every SKU of this stand-in belongs to.</summary>
    public readonly string OrganizationId = Guid.NewGuid().ToString("N");
}

public static partial class StandIn
{
    static partial void MapSkus(WebApplication app, Store store)
    {
        // Fields the server makes; a client's copy of them is ignored.
        string[] serverFields = { "id", "branch_id", "product_id", "hash", "created", "updated", "organization_id" };

        app.MapPost("/api/v1/skus", async (HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            var missing = new[] { "iv_id", "branch_iv_id", "product_iv_id" }
                .Where(f => string.IsNullOrWhiteSpace(Sku.Text(body, f)))
                .Select(f => (f, "is required")).ToArray();
            if (missing.Length > 0)
                return Error(400, "Validation failed", missing);

            var sku = (JsonObject)body.DeepClone();
            foreach (var field in serverFields)
                sku.Remove(field);
            var ivId = Sku.Text(sku, "iv_id")!;
            Sku.Stamp(store, sku);
            sku["created"] = Now();
            sku["updated"] = sku["created"]!.DeepClone();
            if (!store.Skus.TryAdd(Sku.Key(ivId, Sku.Text(sku, "branch_iv_id")!), sku))
                return Error(409, $"SKU '{ivId}' already exists in branch '{Sku.Text(sku, "branch_iv_id")}'");
            return Results.Json(Sku.Envelope("SKU created", new JsonObject { ["id"] = sku["id"]!.DeepClone(), ["iv_id"] = ivId }), statusCode: 201);
        });

        app.MapGet("/api/v1/skus/iv/{ivId}", (string ivId, string? branch_iv_id) =>
        {
            var sku = Sku.Find(store, ivId, branch_iv_id);
            if (sku == null)
                return Sku.NotFound(ivId, branch_iv_id);
            lock (store.Gate)
                return Results.Json(sku.DeepClone());
        });

        app.MapPut("/api/v1/skus/iv/{ivId}", async (HttpRequest request, string ivId, string? branch_iv_id) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            var sku = Sku.Find(store, ivId, branch_iv_id);
            if (sku == null)
                return Sku.NotFound(ivId, branch_iv_id);
            lock (store.Gate)
            {
                // The keys and the server's own fields stay; every other field sent replaces the stored one.
                foreach (var (name, value) in body.Where(f => f.Value != null && !serverFields.Contains(f.Key)
                             && f.Key is not ("iv_id" or "branch_iv_id" or "product_iv_id")).ToList())
                    sku[name] = value!.DeepClone();
                sku["updated"] = Now();
                return Results.Json(Sku.Envelope("SKU updated", new JsonObject { ["iv_id"] = ivId, ["updated"] = sku["updated"]!.DeepClone() }));
            }
        });

        app.MapPatch("/api/v1/skus/iv/{ivId}/stock", async (HttpRequest request, string ivId, string? branch_iv_id) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            if (body["qty"] == null && body["available"] == null)
                return Error(400, "Validation failed", ("qty", "qty or available is required"));
            var sku = Sku.Find(store, ivId, branch_iv_id);
            if (sku == null)
                return Sku.NotFound(ivId, branch_iv_id);
            lock (store.Gate)
            {
                foreach (var field in new[] { "qty", "available" })
                    if (body[field] != null)
                        sku[field] = body[field]!.DeepClone();
                sku["updated"] = Now();
                return Results.Json(Sku.Envelope("SKU stock updated", new JsonObject { ["iv_id"] = ivId, ["updated"] = sku["updated"]!.DeepClone() }));
            }
        });

        app.MapDelete("/api/v1/skus/iv/{ivId}", (string ivId, string? branch_iv_id) =>
        {
            var sku = Sku.Find(store, ivId, branch_iv_id);
            if (sku == null || !store.Skus.TryRemove(Sku.Key(ivId, Sku.Text(sku, "branch_iv_id")!), out _))
                return Sku.NotFound(ivId, branch_iv_id);
            return Results.Json(Sku.Envelope("SKU deleted", new JsonObject { ["iv_id"] = ivId }));
        });

        app.MapPost("/api/v1/skus/bulk", (HttpRequest request) =>
            BulkUpsert(request, store, "skus", store.Skus, s => KeyOf(s, "iv_id", "branch_iv_id"), new[] { "iv_id", "branch_iv_id", "product_iv_id" },
                (_, sku, isNew) =>
                {
                    if (isNew)
                        Sku.Stamp(store, sku);
                }));

        // The price feed: each stored SKU's keys and price.
        app.MapGet("/api/v1/skus/feed-prices", () =>
        {
            JsonNode[] prices;
            lock (store.Gate)
                prices = store.Skus.Values.OrderBy(s => Sku.Text(s, "created"), StringComparer.Ordinal)
                    .Select(s => (JsonNode)new JsonObject
                    {
                        ["iv_id"] = s["iv_id"]!.DeepClone(),
                        ["branch_iv_id"] = s["branch_iv_id"]!.DeepClone(),
                        ["product_iv_id"] = s["product_iv_id"]?.DeepClone(),
                        ["price"] = s["price"]?.DeepClone(),
                        ["available"] = s["available"]?.DeepClone()
                    }).ToArray();
            return Results.Json(new JsonObject { ["data"] = new JsonArray(prices), ["count"] = prices.Length, ["timestamp"] = Now() });
        });

        app.MapGet("/api/v1/skus/health", () => Results.Json(new JsonObject
        {
            ["status"] = "healthy",
            ["module"] = "skus",
            ["skus"] = store.Skus.Count,
            ["timestamp"] = Now()
        }));

        app.MapGet("/api/v1/skus", (HttpRequest request) =>
        {
            var query = request.Query;
            var page = int.TryParse(query["page"], out var pg) && pg > 0 ? pg : 1;
            var limit = int.TryParse(query["limit"], out var lm) && lm > 0 ? lm : 50;
            bool? Flag(string name) => bool.TryParse(query[name], out var b) ? b : null;
            var available = Flag("available");
            var lowStock = Flag("low_stock");
            List<JsonObject> matches;
            lock (store.Gate)
                matches = store.Skus.Values
                    .Where(s => string.IsNullOrEmpty(query["branch_iv_id"]) || Sku.Text(s, "branch_iv_id") == query["branch_iv_id"])
                    .Where(s => string.IsNullOrEmpty(query["product_iv_id"]) || Sku.Text(s, "product_iv_id") == query["product_iv_id"])
                    .Where(s => available == null || (s["available"]?.GetValue<bool>() ?? false) == available)
                    .Where(s => lowStock == null || Sku.IsLowStock(s) == lowStock)
                    .OrderBy(s => Sku.Text(s, "created"), StringComparer.Ordinal).ThenBy(s => Sku.Text(s, "iv_id"), StringComparer.Ordinal)
                    .Select(s => (JsonObject)s.DeepClone())
                    .ToList();
            var items = matches.Skip((page - 1) * limit).Take(limit).ToArray();
            return Results.Json(new JsonObject
            {
                ["data"] = new JsonArray(items),
                ["page"] = page,
                ["limit"] = limit,
                ["count"] = items.Length,
                ["total_count"] = matches.Count,
                ["has_next"] = page * limit < matches.Count
            });
        });
    }
}

/// <summary>Helpers of the SKU routes.</summary>
file static class Sku
{
    public static string Key(string ivId, string branchIvId) => ivId + "|" + branchIvId;

    /// <summary>Sets a new SKU's server fields: its id, its product's and branch's ids, hash and tenant.</summary>
    public static void Stamp(Store store, JsonObject sku)
    {
        var productIvId = Text(sku, "product_iv_id")!;
        var product = store.Products.TryGetValue(productIvId, out var p) ? p : null;
        sku["id"] = Guid.NewGuid().ToString("N");
        sku["product_id"] = Text(product, "id");
        sku["branch_id"] = store.Branches.TryGetValue(Text(sku, "branch_iv_id")!, out var branch) ? Text(branch, "id") : null;
        sku["hash"] = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            product == null ? productIvId : string.Join("\n", new[] { "name_en", "name_ar", "desc_en", "desc_ar" }.Select(f => Text(product, f)))))).ToLowerInvariant();
        sku["organization_id"] = store.OrganizationId;
    }

    /// <summary>The SKU in the branch given, or without a branch the oldest SKU with that iv_id.</summary>
    public static JsonObject? Find(Store store, string ivId, string? branchIvId) =>
        !string.IsNullOrEmpty(branchIvId)
            ? store.Skus.TryGetValue(Key(ivId, branchIvId), out var sku) ? sku : null
            : store.Skus.Values.Where(s => Text(s, "iv_id") == ivId).MinBy(s => Text(s, "created"));

    public static IResult NotFound(string ivId, string? branchIvId) =>
        StandIn.Error(404, string.IsNullOrEmpty(branchIvId) ? $"SKU '{ivId}' not found" : $"SKU '{ivId}' not found in branch '{branchIvId}'");

    /// <summary>Low stock: a quantity at or below the SKU's reorder threshold.</summary>
    public static bool IsLowStock(JsonObject sku) =>
        sku["qty"] != null && sku["reorder_threshold"] != null &&
        sku["qty"]!.GetValue<double>() <= sku["reorder_threshold"]!.GetValue<double>();

    public static JsonObject Envelope(string message, JsonObject data) => new()
    {
        ["success"] = true,
        ["message"] = message,
        ["timestamp"] = StandIn.Now(),
        ["data"] = data
    };

    public static string? Text(JsonObject? node, string field) =>
        node?[field] is JsonValue value ? value.ToString() : null;
}
