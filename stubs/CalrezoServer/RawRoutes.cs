// Part of the stand-in Calrezo API (see Program.cs): the raw API's customer and branch bulk routes, branch
// working hours, and the bulk upsert shared by the resources' bulk routes.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Primitives;

namespace CalrezoServer;

public static partial class StandIn
{
    static partial void MapRawRoutes(WebApplication app, Store store)
    {
        // Customers are matched by email; an unknown email gets a new customer.
        app.MapPost("/api/v1/customers/bulk", (HttpRequest request) =>
            BulkUpsert(request, store, "customers", store.Customers,
                c => KeyOf(c, "email") is { } email
                    ? store.Customers.Values.FirstOrDefault(k => string.Equals(k["email"]?.ToString(), email, StringComparison.OrdinalIgnoreCase))?["id"]?.ToString() ?? Guid.NewGuid().ToString()
                    : null,
                new[] { "first_name", "last_name", "email" }, (id, customer, isNew) => customer["id"] = id));

        app.MapPost("/api/v1/branches/bulk", (HttpRequest request) =>
            BulkUpsert(request, store, "branches", store.Branches, b => KeyOf(b, "iv_id"), new[] { "iv_id", "name_en", "name_ar", "location" },
                (_, branch, isNew) =>
                {
                    if (!isNew)
                        return;
                    branch["id"] = Guid.NewGuid().ToString();
                    branch["status"] ??= "New";
                    branch["active"] ??= true;
                    branch["photos"] ??= new JsonArray();
                }));

        // The body is the week: each day's open and close times, or closed.
        app.MapPut("/api/v1/branches/{ivId}/working-hours", async (string ivId, HttpRequest request) =>
        {
            string[] days = { "monday", "tuesday", "wednesday", "thursday", "friday", "saturday", "sunday" };
            var hours = await ReadObject(request);
            if (hours == null || hours.Count == 0)
                return Error(400, "Validation failed", ("working_hours", "is required"));
            var wrong = hours.Where(d => !days.Contains(d.Key) || d.Value is not JsonObject).Select(d => (d.Key, "is not a day of the week")).ToArray();
            if (wrong.Length > 0)
                return Error(400, "Validation failed", wrong);
            if (!store.Branches.TryGetValue(ivId, out var branch))
                return Error(404, $"Branch '{ivId}' not found");
            lock (store.Gate)
            {
                branch["working_hours"] = hours.DeepClone();
                branch["updated"] = Now();
            }
            return Results.Json(new JsonObject
            {
                ["success"] = true,
                ["message"] = "Working hours updated",
                ["timestamp"] = Now(),
                ["data"] = new JsonObject { ["iv_id"] = ivId, ["working_hours"] = hours }
            });
        });
    }

    /// <summary>
    /// A JSON body as form fields, objects and arrays as their JSON text, so that the branch
    /// routes read the raw API's JSON writes as they read a multipart form.
    /// </summary>
    public static async Task<IFormCollection> JsonAsForm(HttpRequest request) =>
        new FormCollection((await ReadObject(request) ?? new JsonObject()).Where(f => f.Value != null)
            .ToDictionary(f => f.Key, f => new StringValues(f.Value is JsonValue v ? v.ToString() : f.Value!.ToJsonString())));

    /// <summary>The fields' values joined by '|', or null when one of them is blank.</summary>
    public static string? KeyOf(JsonObject item, params string[] fields)
    {
        var values = fields.Select(f => item[f] is JsonValue v ? v.ToString() : null).ToList();
        return values.Any(string.IsNullOrWhiteSpace) ? null : string.Join("|", values);
    }

    /// <summary>
    /// Upserts each item of the body's list by its key (keyOf: the store key, null when the item
    /// lacks its key fields): a known key gets the fields sent, an unknown one is created when it
    /// has every required field. stamp(key, record, isNew) sets the server's own fields. Answers
    /// the created, updated and failed counts.
    /// </summary>
    public static async Task<IResult> BulkUpsert(HttpRequest request, Store store, string list, ConcurrentDictionary<string, JsonObject> records,
        Func<JsonObject, string?> keyOf, string[] required, Action<string, JsonObject, bool> stamp)
    {
        var items = (await ReadObject(request))?[list] as JsonArray;
        if (items == null || items.Count == 0)
            return Error(400, "Validation failed", (list, "is required"));
        int created = 0, updated = 0;
        var errors = new JsonArray();
        lock (store.Gate)
        {
            for (var index = 0; index < items.Count; index++)
            {
                var item = items[index] as JsonObject ?? new JsonObject();
                var key = keyOf(item);
                var isNew = key == null || !records.TryGetValue(key, out _);
                var missing = required.Where(f => item[f] is null || item[f] is JsonValue v && string.IsNullOrWhiteSpace(v.ToString())).ToList();
                if (key == null || isNew && missing.Count > 0)
                {
                    errors.Add(new JsonObject { ["index"] = index, ["error"] = string.Join(", ", missing) + " is required" });
                    continue;
                }
                var record = isNew ? new JsonObject { ["created"] = Now() } : records[key];
                foreach (var (field, value) in item)
                    if (value != null && field is not ("id" or "created" or "updated" or "organization_id" or "hash"))
                        record[field] = value.DeepClone();
                record["updated"] = Now();
                stamp(key, record, isNew);
                records[key] = record;
                if (isNew)
                    created++;
                else
                    updated++;
            }
        }
        return Results.Json(new JsonObject
        {
            ["success"] = errors.Count == 0,
            ["message"] = $"{created} created, {updated} updated, {errors.Count} failed",
            ["timestamp"] = Now(),
            ["data"] = new JsonObject { ["created"] = created, ["updated"] = updated, ["failed"] = errors.Count, ["errors"] = errors }
        });
    }
}
