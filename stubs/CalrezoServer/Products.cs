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

        // A product is read, updated and deleted by its iv_id under /products/iv/ and /products/ alike.
        foreach (var route in new[] { "/api/v1/products/iv/{ivId}", "/api/v1/products/{ivId}" })
            MapProductByIvId(app, store, route);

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
            // In stock: some SKU of the product has a quantity above zero.
            bool Stocked(JsonObject product) => !bool.TryParse(q["has_stock"], out var wanted) ||
                store.Skus.Values.Any(s => s["product_iv_id"]?.ToString() == product["iv_id"]!.ToString() && s["qty"]?.GetValue<double>() > 0) == wanted;
            bool Matches(JsonObject product) =>
                Stocked(product) && Flag(product, "is_enabled") && Flag(product, "is_fast_moving") && Flag(product, "is_refrigerated") &&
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

        app.MapPost("/api/v1/products/bulk", (HttpRequest request) =>
            BulkUpsert(request, store, "products", store.Products, p => KeyOf(p, "iv_id"), new[] { "iv_id", "name_en" }, (_, product, isNew) =>
            {
                if (isNew)
                {
                    product["id"] = Guid.NewGuid().ToString();
                    product["organization_id"] = store.OrganizationId;
                }
                product.Remove("hash");
                product["hash"] = ProductHash(product);
            }));

        // The export is CSV, one line a stored product.
        app.MapGet("/api/v1/products/export", () =>
        {
            string[] columns = { "iv_id", "name_en", "name_ar", "category_id", "brand_id", "barcode", "average_price", "is_enabled" };
            static string Cell(JsonNode? value)
            {
                var text = value?.ToString() ?? "";
                return text.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
            }
            var lines = new List<string> { string.Join(",", columns) };
            lock (store.Gate)
                lines.AddRange(store.Products.Values.OrderBy(p => p["created"]!.GetValue<string>())
                    .Select(p => string.Join(",", columns.Select(c => Cell(p[c])))));
            return Results.Text(string.Join("\n", lines) + "\n", "text/csv");
        });

        app.MapGet("/api/v1/products/health", () => Results.Json(new JsonObject
        {
            ["status"] = "healthy",
            ["module"] = "products",
            ["products"] = store.Products.Count,
            ["timestamp"] = Now()
        }));

        // A draft description made from the product's own fields; PUT stores the caller's draft instead.
        app.MapPost("/api/v1/products/{id}/ai-description/draft", (string id) =>
        {
            var product = ProductByIdOrIvId(store, id);
            if (product == null)
                return Error(404, $"Product '{id}' not found");
            lock (store.Gate)
            {
                string Field(string name) => product[name]?.ToString() ?? "";
                var context = new JsonObject();
                foreach (var field in new[] { "name_en", "name_ar", "brand_id", "category_id" })
                    if (Field(field).Length > 0)
                        context[field] = Field(field);
                var draft = new JsonObject
                {
                    ["desc_en"] = Field("name_en") + (Field("brand_id").Length > 0 ? " by " + Field("brand_id") : "") +
                                  (Field("category_id").Length > 0 ? ", from our " + Field("category_id") + " range" : "") + ".",
                    ["desc_ar"] = Field("name_ar").Length > 0 ? Field("name_ar") + "." : Field("name_en") + ".",
                    ["context"] = context
                };
                return Results.Json(ProductAnswer("Draft generated", StoreDraft(product, draft)), statusCode: 201);
            }
        });

        app.MapPut("/api/v1/products/{id}/ai-description/draft", async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            if (body["desc_en"] == null && body["desc_ar"] == null)
                return Error(400, "Validation failed", ("desc_en", "desc_en or desc_ar is required"));
            var product = ProductByIdOrIvId(store, id);
            if (product == null)
                return Error(404, $"Product '{id}' not found");
            lock (store.Gate)
                return Results.Json(ProductAnswer("Draft stored", StoreDraft(product, body)));
        });

        // Each image names exactly one of image_name (served from the company URL) or media_id.
        app.MapPost("/api/v1/products/{id}/photo", async (string id, HttpRequest request) =>
        {
            var images = (await ReadObject(request))?["custom_images"] as JsonArray;
            if (images == null || images.Count == 0)
                return Error(400, "Validation failed", ("custom_images", "is required"));
            var wrong = images.Select((image, i) => (image, i)).Where(x => (x.image?["image_name"] == null) == (x.image?["media_id"] == null))
                .Select(x => ($"custom_images[{x.i}]", "needs exactly one of image_name or media_id")).ToArray();
            if (wrong.Length > 0)
                return Error(400, "Validation failed", wrong);
            if (!store.Products.TryGetValue(id, out var product))
                return Error(404, $"Product '{id}' not found");
            var companyUrl = JsonNode.Parse(File.ReadAllText(SettingsPath))?["company_url"]?.ToString().TrimEnd('/');
            var stored = new JsonArray(images.Select(image => (JsonNode)new JsonObject
            {
                ["url"] = image!["image_name"] != null ? $"{companyUrl}/{image["image_name"]}" : null,
                ["media_id"] = image["media_id"]?.DeepClone(),
                ["alt"] = image["alt"]?.DeepClone()
            }).ToArray());
            lock (store.Gate)
            {
                product["custom_images"] = stored;
                product["updated"] = Now();
                return Results.Json(ProductAnswer("Product images updated", new JsonObject { ["iv_id"] = id, ["custom_images"] = stored.DeepClone() }));
            }
        });
    }

    /// <summary>A product by its server id or else by its iv_id.</summary>
    private static JsonObject? ProductByIdOrIvId(Store store, string id) =>
        store.Products.Values.FirstOrDefault(p => p["id"]?.ToString() == id) ?? store.Products.GetValueOrDefault(id);

    /// <summary>Keeps the draft on the product with the hash of its context; call under store.Gate.</summary>
    private static JsonObject StoreDraft(JsonObject product, JsonObject draft)
    {
        var stored = (JsonObject)draft.DeepClone();
        stored["context"] ??= new JsonObject();
        stored["context_hash"] = ProductHash(stored["context"]!.AsObject());
        stored["product_id"] = product["id"]?.DeepClone();
        stored["updated"] = Now();
        product["ai_description_draft"] = stored;
        return (JsonObject)stored.DeepClone();
    }

    /// <summary>Maps the read, update and delete of one product by iv_id on the route given.</summary>
    private static void MapProductByIvId(WebApplication app, Store store, string route)
    {
        app.MapGet(route, (string ivId) =>
        {
            if (!store.Products.TryGetValue(ivId, out var product))
                return Error(404, $"Product '{ivId}' not found");
            lock (store.Gate)
                return Results.Json(product.DeepClone());
        });

        app.MapPut(route, async (string ivId, HttpRequest request) =>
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

        app.MapDelete(route, (string ivId) =>
            store.Products.TryRemove(ivId, out _) ? Results.NoContent() : Error(404, $"Product '{ivId}' not found"));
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
