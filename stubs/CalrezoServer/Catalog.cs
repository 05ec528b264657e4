// Part of the stand-in Calrezo API (see Program.cs): brands, categories and generics.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using static CalrezoServer.StandIn;

namespace CalrezoServer;

public sealed partial class Store
{
    /// <summary>Brands by brand_code.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> Brands = new();
    /// <summary>Categories by category_code; parent_code links them into a tree.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> Categories = new();
    /// <summary>Generics by generic_code.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> Generics = new();
}

public static partial class StandIn
{
    static partial void MapCatalog(WebApplication app, Store store) => CatalogRoutes.Map(app, store);
}

/// <summary>
/// One catalog resource: its route, its key field, its records and the test telling whether a
/// stored product refers to one of them.
/// </summary>
file sealed record CatalogKind(string Plural, string CodeField,
    ConcurrentDictionary<string, JsonObject> Records, Func<JsonObject, string, bool> Refers);

file static class CatalogRoutes
{
    public static void Map(WebApplication app, Store store)
    {
        var brands = new CatalogKind("brands", "brand_code", store.Brands,
            (product, code) => FieldText(product, "brand_id") == code);
        var categories = new CatalogKind("categories", "category_code", store.Categories,
            (product, code) => FieldText(product, "category_id") == code);
        var generics = new CatalogKind("generics", "generic_code", store.Generics,
            (product, code) => FieldText(product, "generic") == code ||
                               product["generics"] is JsonArray list && list.Any(g => g?.ToString() == code));
        foreach (var kind in new[] { brands, categories, generics })
            MapCatalogKind(app, store, kind);

        foreach (var kind in new[] { brands, categories })
        {
            app.MapPatch($"/api/v1/{kind.Plural}/code/{{code}}/products", async (string code, HttpRequest request) =>
            {
                var body = await ReadObject(request);
                if (body?["products"] is not JsonArray products)
                    return Error(400, "Validation failed", ("products", "is required"));
                lock (store.Gate)
                {
                    if (!kind.Records.TryGetValue(code, out var record))
                        return Error(404, $"{kind.Plural} '{code}' not found");
                    record["products"] = products.DeepClone();
                    record["updated"] = Now();
                    return Results.Json(View(store, kind, record));
                }
            });
        }

        app.MapPost("/api/v1/generics/search", async (HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            var hasProducts = body["has_products"]?.GetValue<bool>();
            var matches = Matching(store, generics, FieldText(body, "query"), hasProducts);
            return Results.Json(Page(matches, Number(body, "page"), Number(body, "limit")));
        });

        app.MapGet("/api/v1/categories/tree", (string? root, int? max_depth) =>
        {
            lock (store.Gate)
            {
                if (root != null && !store.Categories.ContainsKey(root))
                    return Error(404, $"categories '{root}' not found");
                JsonArray Level(string? parent, int depth) => new(store.Categories.Values
                    .Where(c => FieldText(c, "parent_code") == parent)
                    .OrderBy(c => FieldText(c, "category_code"), StringComparer.Ordinal)
                    .Select(c => (JsonNode)Node(c, depth)).ToArray());
                JsonObject Node(JsonObject category, int depth) => new()
                {
                    ["category_code"] = FieldText(category, "category_code"),
                    ["name_en"] = FieldText(category, "name_en"),
                    ["name_ar"] = FieldText(category, "name_ar"),
                    ["level"] = depth,
                    ["children"] = depth < (max_depth ?? int.MaxValue) ? Level(FieldText(category, "category_code"), depth + 1) : new JsonArray()
                };
                var data = root == null ? Level(null, 1) : new JsonArray(Node(store.Categories[root], 1));
                return Results.Json(new JsonObject { ["data"] = data, ["root"] = root, ["max_depth"] = max_depth });
            }
        });

        app.MapPatch("/api/v1/categories/code/{code}/move", async (string code, HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (body == null || !body.ContainsKey("parent_code"))
                return Error(400, "Validation failed", ("parent_code", "is required"));
            var parent = FieldText(body, "parent_code");
            lock (store.Gate)
            {
                if (!store.Categories.TryGetValue(code, out var category))
                    return Error(404, $"categories '{code}' not found");
                if (parent != null && !store.Categories.ContainsKey(parent))
                    return Error(400, "Validation failed", ("parent_code", $"category '{parent}' does not exist"));
                if (parent == code || parent != null && Ancestors(store, parent).Contains(code))
                    return Error(400, "Validation failed", ("parent_code", "cannot be the category or one of its descendants"));
                category["parent_code"] = parent;
                category["updated"] = Now();
                return Results.Json(View(store, categories, category));
            }
        });
    }

    private static void MapCatalogKind(WebApplication app, Store store, CatalogKind kind)
    {
        var route = "/api/v1/" + kind.Plural;

        app.MapGet(route, (HttpRequest request) =>
        {
            var query = request.Query;
            bool? hasProducts = query.ContainsKey("has_products") ? query["has_products"] == "true" : null;
            var matches = Matching(store, kind, query["search"], hasProducts);
            if (kind.Plural == "categories")
            {
                string? parent = query["parent"];
                if (parent != null && !store.Categories.ContainsKey(parent))
                    return Error(404, $"categories '{parent}' not found");
                matches = WithinDepth(store, matches, parent, Number(query["depth"]));
            }
            return Results.Json(Page(matches, Number(query["page"]), Number(query["limit"])));
        });

        app.MapPost(route, async (HttpRequest request) =>
        {
            var body = await ReadObject(request);
            var code = body == null ? null : FieldText(body, kind.CodeField);
            if (string.IsNullOrWhiteSpace(code))
                return Error(400, "Validation failed", (kind.CodeField, "is required"));
            lock (store.Gate)
            {
                if (kind.Records.ContainsKey(code))
                    return Error(409, $"{kind.Plural} '{code}' already exists", (kind.CodeField, "already exists"));
                if (ParentError(store, kind, body!) is { } error)
                    return error;
                var record = Upsert(kind, code, body!);
                return Results.Json(View(store, kind, record), statusCode: 201);
            }
        });

        app.MapPost(route + "/bulk", async (HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (body?[kind.Plural] is not JsonArray items)
                return Error(400, "Validation failed", (kind.Plural, "is required"));
            var created = 0;
            var updated = 0;
            var codes = new JsonArray();
            var errors = new JsonArray();
            lock (store.Gate)
            {
                for (var index = 0; index < items.Count; index++)
                {
                    var item = items[index] as JsonObject;
                    var code = item == null ? null : FieldText(item, kind.CodeField);
                    var problem = string.IsNullOrWhiteSpace(code)
                        ? $"{kind.CodeField} is required"
                        : ParentError(store, kind, item!) is null ? null : "parent_code does not exist";
                    if (problem != null)
                    {
                        errors.Add(new JsonObject { ["index"] = index, ["code"] = code, ["error"] = problem });
                        continue;
                    }
                    if (kind.Records.ContainsKey(code!)) updated++; else created++;
                    Upsert(kind, code!, item!);
                    codes.Add(code);
                }
            }
            return Results.Json(new JsonObject
            {
                ["success"] = errors.Count == 0,
                ["message"] = $"{codes.Count} {kind.Plural} upserted",
                ["data"] = new JsonObject
                {
                    ["processed"] = codes.Count,
                    ["created"] = created,
                    ["updated"] = updated,
                    ["failed"] = errors.Count,
                    ["codes"] = codes,
                    ["errors"] = errors
                },
                ["timestamp"] = Now()
            });
        });

        app.MapGet(route + "/health", () => Results.Json(new JsonObject
        {
            ["status"] = "healthy",
            ["module"] = kind.Plural,
            ["total_count"] = kind.Records.Count,
            ["timestamp"] = Now()
        }));

        foreach (var item in new[] { route + "/code/{code}", route + "/{code}" })
        {
            app.MapGet(item, (string code) =>
            {
                lock (store.Gate)
                    return kind.Records.TryGetValue(code, out var record)
                        ? Results.Json(View(store, kind, record))
                        : Error(404, $"{kind.Plural} '{code}' not found");
            });

            app.MapPut(item, async (string code, HttpRequest request) =>
            {
                var body = await ReadObject(request) ?? new JsonObject();
                // The key, the id and the place in the tree (see move) are not changed here.
                foreach (var key in new[] { kind.CodeField, "id", "created", "parent_code" })
                    body.Remove(key);
                lock (store.Gate)
                {
                    if (!kind.Records.ContainsKey(code))
                        return Error(404, $"{kind.Plural} '{code}' not found");
                    return Results.Json(View(store, kind, Upsert(kind, code, body)));
                }
            });

            app.MapDelete(item, (string code, bool? force, bool? cascade) =>
            {
                lock (store.Gate)
                {
                    if (!kind.Records.ContainsKey(code))
                        return Error(404, $"{kind.Plural} '{code}' not found");
                    var children = kind.Records.Values.Where(c => FieldText(c, "parent_code") == code).ToList();
                    var removed = cascade == true
                        ? kind.Records.Keys.Where(c => c == code || Ancestors(store, c).Contains(code)).ToList()
                        : new List<string> { code };
                    if (force != true && removed.Any(c => Attached(store, kind, c).Count > 0))
                        return Error(409, $"{kind.Plural} '{code}' still has products; delete with force=true");
                    if (children.Count > 0 && cascade != true && force != true)
                        return Error(409, $"{kind.Plural} '{code}' has child categories; delete with cascade=true or force=true");
                    // With force alone the children are detached and become top-level categories.
                    foreach (var child in children)
                        child["parent_code"] = null;
                    foreach (var c in removed)
                        kind.Records.TryRemove(c, out _);
                    return Results.Json(new JsonObject
                    {
                        ["success"] = true,
                        ["message"] = $"{removed.Count} {kind.Plural} deleted",
                        ["deleted"] = new JsonArray(removed.Select(c => (JsonNode)c!).ToArray())
                    });
                }
            });
        }
    }

    /// <summary>Creates or merges a record from the body's fields; the caller holds store.Gate.</summary>
    private static JsonObject Upsert(CatalogKind kind, string code, JsonObject body)
    {
        var now = Now();
        var record = kind.Records.GetOrAdd(code, _ => new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString("N"),
            [kind.CodeField] = code,
            ["created"] = now
        });
        foreach (var pair in body)
        {
            if (pair.Key is not "id" and not "created")
                record[pair.Key] = pair.Value?.DeepClone();
        }
        record["updated"] = now;
        return record;
    }

    /// <summary>A 400 when a category names a parent that is not stored.</summary>
    private static IResult? ParentError(Store store, CatalogKind kind, JsonObject body)
    {
        var parent = kind.Plural == "categories" ? FieldText(body, "parent_code") : null;
        return parent == null || store.Categories.ContainsKey(parent)
            ? null
            : Error(400, "Validation failed", ("parent_code", $"category '{parent}' does not exist"));
    }

    /// <summary>
    /// The categories at most depth levels below parent (its children are level 1; without depth,
    /// only them), or from the top when there is no parent (all levels without depth).
    /// </summary>
    private static List<JsonObject> WithinDepth(Store store, List<JsonObject> categories, string? parent, int? depth)
    {
        lock (store.Gate)
            return categories.Where(c =>
            {
                var path = Ancestors(store, FieldText(c, "category_code")!);
                var below = parent == null ? path.Count + 1 : path.IndexOf(parent) + 1;
                return below > 0 && below <= (depth ?? (parent == null ? int.MaxValue : 1));
            }).ToList();
    }

    /// <summary>Codes of a category's ancestors, its parent first.</summary>
    private static List<string> Ancestors(Store store, string code)
    {
        var path = new List<string>();
        while (store.Categories.TryGetValue(code, out var category) && FieldText(category, "parent_code") is { } parent && !path.Contains(parent))
        {
            path.Add(parent);
            code = parent;
        }
        return path;
    }

    /// <summary>The products attached through PATCH .../products and those whose own fields name the record.</summary>
    private static List<string> Attached(Store store, CatalogKind kind, string code)
    {
        var products = kind.Records.TryGetValue(code, out var record) && record["products"] is JsonArray list
            ? list.Select(p => p?.ToString()).OfType<string>().ToList()
            : new List<string>();
        products.AddRange(store.Products.Values.Where(p => kind.Refers(p, code)).Select(p => FieldText(p, "iv_id")).OfType<string>());
        return products.Distinct().ToList();
    }

    private static JsonObject View(Store store, CatalogKind kind, JsonObject record)
    {
        var view = (JsonObject)record.DeepClone();
        var products = Attached(store, kind, FieldText(record, kind.CodeField)!);
        view["products"] = new JsonArray(products.Select(p => (JsonNode)p!).ToArray());
        view["product_count"] = products.Count;
        view["has_products"] = products.Count > 0;
        return view;
    }

    /// <summary>Views of the records whose code or names contain search, in code order.</summary>
    private static List<JsonObject> Matching(Store store, CatalogKind kind, string? search, bool? hasProducts)
    {
        lock (store.Gate)
            return kind.Records.Values
                .Select(r => View(store, kind, r))
                .Where(v => string.IsNullOrEmpty(search) || new[] { kind.CodeField, "name_en", "name_ar" }
                    .Any(f => FieldText(v, f)?.Contains(search, StringComparison.OrdinalIgnoreCase) == true))
                .Where(v => hasProducts == null || v["has_products"]!.GetValue<bool>() == hasProducts)
                .OrderBy(v => FieldText(v, kind.CodeField), StringComparer.Ordinal)
                .ToList();
    }

    private static JsonObject Page(List<JsonObject> items, int? page, int? limit)
    {
        var p = Math.Max(page ?? 1, 1);
        var l = Math.Clamp(limit ?? 20, 1, 1000);
        var data = items.Skip((p - 1) * l).Take(l).Select(i => (JsonNode)i).ToArray();
        return new JsonObject
        {
            ["data"] = new JsonArray(data),
            ["page"] = p,
            ["limit"] = l,
            ["count"] = data.Length,
            ["total_count"] = items.Count,
            ["has_next"] = p * l < items.Count
        };
    }

    private static int? Number(string? text) => int.TryParse(text, out var n) ? n : null;

    private static int? Number(JsonObject node, string field) =>
        node[field] is JsonValue value && value.TryGetValue<int>(out var n) ? n : null;
}
