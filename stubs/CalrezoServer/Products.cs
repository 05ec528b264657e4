// Part of the stand-in Calrezo API (see Program.cs): the product routes.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace CalrezoServer;

public static partial class StandIn
{
    static partial void MapProducts(WebApplication app, Store store)
    {
        app.MapPost("/api/v1/products", async (HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            var missing = new[] { "iv_id", "name_en" }
                .Where(f => string.IsNullOrWhiteSpace(body[f]?.GetValue<string>()))
                .Select(f => (f, "is required")).ToArray();
            if (missing.Length > 0)
                return Error(400, "Product validation failed", missing);
            var ivId = body["iv_id"]!.GetValue<string>();
            var product = body.DeepClone().AsObject();
            product["id"] = Guid.NewGuid().ToString();
            product["organization_id"] = store.OrganizationId;
            product["created"] = Now();
            product["updated"] = product["created"]!.DeepClone();
            product["hash"] = ProductHash(body);
            if (!store.Products.TryAdd(ivId, product))
                return Error(409, $"Product '{ivId}' already exists");
            return Results.Json(ProductAnswer("Product created", new JsonObject { ["id"] = product["id"]!.GetValue<string>(), ["iv_id"] = ivId }), statusCode: 201);
        });

        app.MapGet("/api/v1/products/iv/{ivId}", (string ivId) =>
        {
            if (!store.Products.TryGetValue(ivId, out var product))
                return Error(404, $"Product '{ivId}' not found");
            lock (store.Gate)
                return Results.Json(product.DeepClone());
        });

        app.MapPut("/api/v1/products/iv/{ivId}", async (string ivId, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            if (!store.Products.TryGetValue(ivId, out var product))
                return Error(404, $"Product '{ivId}' not found");
            lock (store.Gate)
            {
                foreach (var (field, value) in body)
                    if (field is not ("id" or "iv_id" or "created" or "organization_id"))
                        product[field] = value?.DeepClone();
                product["updated"] = Now();
                product.Remove("hash");
                product["hash"] = ProductHash(product);
            }
            return Results.Json(ProductAnswer("Product updated", new JsonObject { ["iv_id"] = ivId }));
        });

        app.MapDelete("/api/v1/products/iv/{ivId}", (string ivId) =>
            store.Products.TryRemove(ivId, out _) ? Results.NoContent() : Error(404, $"Product '{ivId}' not found"));

        app.MapGet("/api/v1/products", (HttpRequest request) =>
        {
            var q = request.Query;
            var page = int.TryParse(q["page"], out var p) ? p : 1;
            var limit = int.TryParse(q["limit"], out var l) ? l : 50;
            if (page < 1 || limit < 1 || limit > 1000)
                return Error(400, "page must be at least 1 and limit between 1 and 1000");
            var search = q["search"].ToString();
            bool Flag(JsonObject product, string field) =>
                !bool.TryParse(q[field == "is_enabled" ? "enabled" : field], out var wanted) ||
                (product[field]?.GetValue<bool>() ?? false) == wanted;
            bool Same(JsonObject product, string field) =>
                string.IsNullOrEmpty(q[field]) || product[field]?.GetValue<string>() == q[field];
            bool Matches(JsonObject product) =>
                Flag(product, "is_enabled") && Flag(product, "is_fast_moving") && Flag(product, "is_refrigerated") &&
                Flag(product, "is_quick_commerce") && Same(product, "category_id") && Same(product, "brand_id") &&
                (search.Length == 0 || new[] { "name_en", "name_ar", "barcode" }.Any(f =>
                    product[f]?.GetValue<string>().Contains(search, StringComparison.OrdinalIgnoreCase) == true));
            List<JsonNode> matching;
            lock (store.Gate)
                matching = store.Products.Values.Where(Matches)
                    .OrderBy(x => x["created"]!.GetValue<string>()).ThenBy(x => x["iv_id"]!.GetValue<string>(), StringComparer.Ordinal)
                    .Select(x => x.DeepClone()).ToList();
            var data = matching.Skip((page - 1) * limit).Take(limit).ToArray();
            return Results.Json(new JsonObject
            {
                ["data"] = new JsonArray(data),
                ["page"] = page,
                ["limit"] = limit,
                ["count"] = data.Length,
                ["total_count"] = matching.Count,
                ["has_next"] = page * limit < matching.Count,
                ["meta"] = new JsonObject { ["total_pages"] = (matching.Count + limit - 1) / limit, ["timestamp"] = Now() }
            });
        });
    }

    /// <summary>The {success, message, timestamp, data} envelope of product writes.</summary>
    private static JsonObject ProductAnswer(string message, JsonObject data) => new()
    {
        ["success"] = true,
        ["message"] = message,
        ["timestamp"] = Now(),
        ["data"] = data
    };

    private static string ProductHash(JsonObject product) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(product.ToJsonString()))).ToLowerInvariant();
}
