// Part of the stand-in Calrezo API (see Program.cs): integrations, configured in calrezo-settings.json
// ("integrations": org id, slug, name, type, enabled and the stored records they sync).
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json.Nodes;

namespace CalrezoServer;

public sealed partial class Store
{
    /// <summary>The integrations of the settings file, read on first use and on reload_config.</summary>
    public JsonArray? IntegrationSettings;
    /// <summary>The last run of each integration by organization_id|slug: last_sync and metrics.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> IntegrationRuns = new();
}

public static partial class StandIn
{
    private const int IntegrationBatchLimit = 50;

    /// <summary>The stand-in's own settings file, copied beside its assembly.</summary>
    public static readonly string SettingsPath = Path.Combine(AppContext.BaseDirectory, "calrezo-settings.json");

    static partial void MapIntegrations(WebApplication app, Store store)
    {
        app.MapGet("/api/v1/integrations", () =>
        {
            var list = new JsonArray();
            lock (store.Gate)
            {
                foreach (var entry in Integrations(store, false).OfType<JsonObject>())
                {
                    list.Add(new JsonObject
                    {
                        ["name"] = entry["name"]?.DeepClone(),
                        ["slug"] = entry["slug"]?.DeepClone(),
                        ["type"] = entry["type"]?.DeepClone(),
                        ["enabled"] = entry["enabled"]?.DeepClone(),
                        ["organization_id"] = entry["organization_id"]?.DeepClone(),
                        ["last_sync"] = LastRun(store, entry)["last_sync"]?.DeepClone()
                    });
                }
            }
            return Results.Json(new JsonObject { ["integrations"] = list, ["count"] = list.Count });
        });

        app.MapGet("/api/v1/integrations/{org}/{slug}/config", (string org, string slug) =>
        {
            lock (store.Gate)
            {
                if (FindIntegration(store, org, slug, false) is not { } entry)
                    return IntegrationNotFound(org, slug);
                var config = (JsonObject)entry.DeepClone();
                config["configured_at"] = new DateTimeOffset(File.GetLastWriteTimeUtc(SettingsPath)).ToString("o");
                config["last_sync"] = LastRun(store, entry)["last_sync"]?.DeepClone();
                return Results.Json(config);
            }
        });

        app.MapPost("/api/v1/integrations/{org}/{slug}/execute", async (string org, string slug, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            lock (store.Gate)
            {
                if (FindIntegration(store, org, slug, body["reload_config"]?.GetValue<bool>() == true) is not { } entry)
                    return IntegrationNotFound(org, slug);
                return Results.Json(RunIntegration(store, entry, body["dry_run"]?.GetValue<bool>() == true, body["full_sync"]?.GetValue<bool>() == true));
            }
        });

        app.MapPost("/api/v1/integrations/{org}/execute-batch", async (string org, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            var slugs = (body["slugs"] as JsonArray)?.Select(s => s?.GetValue<string>() ?? "").ToList() ?? [];
            if (slugs.Count == 0)
                return Error(400, "Validation failed", ("slugs", "is required"));
            if (slugs.Count > IntegrationBatchLimit)
                return Error(400, "Validation failed", ("slugs", $"at most {IntegrationBatchLimit} items"));
            var fullSync = body["full_sync"]?.GetValue<bool>() == true;
            var results = new JsonArray();
            var watch = Stopwatch.StartNew();
            lock (store.Gate)
            {
                foreach (var slug in slugs)
                {
                    var startedAt = Now();
                    var run = FindIntegration(store, org, slug, false) is { } entry
                        ? RunIntegration(store, entry, false, fullSync)
                        : new JsonObject { ["success"] = false, ["error"] = $"Integration '{slug}' not found", ["duration_ms"] = 0 };
                    results.Add(new JsonObject
                    {
                        ["slug"] = slug,
                        ["success"] = run["success"]!.DeepClone(),
                        ["error"] = run["error"]?.DeepClone(),
                        ["duration_ms"] = run["duration_ms"]!.DeepClone(),
                        ["started_at"] = startedAt
                    });
                }
            }
            var successful = results.Count(r => r!["success"]!.GetValue<bool>());
            return Results.Json(new JsonObject
            {
                ["total_requests"] = slugs.Count,
                ["successful"] = successful,
                ["failed"] = slugs.Count - successful,
                ["total_duration_ms"] = watch.ElapsedMilliseconds,
                ["results"] = results
            });
        });
    }

    /// <summary>The configured integrations; call under store.Gate.</summary>
    private static JsonArray Integrations(Store store, bool reload)
    {
        if (reload || store.IntegrationSettings == null)
            store.IntegrationSettings = JsonNode.Parse(File.ReadAllText(SettingsPath))?["integrations"] as JsonArray ?? new JsonArray();
        return store.IntegrationSettings;
    }

    private static JsonObject? FindIntegration(Store store, string org, string slug, bool reload) =>
        Integrations(store, reload).OfType<JsonObject>().FirstOrDefault(e => FieldText(e, "organization_id") == org && FieldText(e, "slug") == slug);

    private static JsonObject LastRun(Store store, JsonObject entry) =>
        store.IntegrationRuns.GetOrAdd(FieldText(entry, "organization_id") + "|" + FieldText(entry, "slug"), _ => new JsonObject());

    private static IResult IntegrationNotFound(string org, string slug) =>
        Error(404, $"Integration '{slug}' not found for organization '{org}'");

    /// <summary>
    /// Syncs the records of the integration's source store: all of them on a full sync, else those
    /// changed since its last sync. A dry run reports them and changes nothing. Call under store.Gate.
    /// </summary>
    private static JsonObject RunIntegration(Store store, JsonObject entry, bool dryRun, bool fullSync)
    {
        var watch = Stopwatch.StartNew();
        var executedAt = Now();
        if (entry["enabled"]?.GetValue<bool>() != true)
            return new JsonObject { ["success"] = false, ["error"] = $"Integration '{FieldText(entry, "slug")}' is disabled", ["executed_at"] = executedAt, ["duration_ms"] = 0, ["processed_ids"] = new JsonArray() };

        var source = FieldText(entry, "source");
        ConcurrentDictionary<string, JsonObject> records = source switch
        {
            "products" => store.Products,
            "skus" => store.Skus,
            "branches" => store.Branches,
            "customers" => store.Customers,
            "offers" => store.Offers,
            "orders" => store.Orders,
            _ => new()
        };
        var lastRun = LastRun(store, entry);
        var since = DateTimeOffset.TryParse(FieldText(lastRun, "last_sync"), out var last) && !fullSync ? last : (DateTimeOffset?)null;
        var processed = records
            .Where(r => since == null || !DateTimeOffset.TryParse(FieldText(r.Value, "updated") ?? FieldText(r.Value, "created"), out var changed) || changed > since)
            .OrderBy(r => r.Key, StringComparer.Ordinal)
            .ToList();
        var metrics = new JsonObject
        {
            ["source"] = source,
            ["full_sync"] = since == null,
            ["dry_run"] = dryRun,
            ["records_total"] = records.Count,
            ["records_processed"] = processed.Count,
            ["records_skipped"] = records.Count - processed.Count
        };
        if (!dryRun)
        {
            foreach (var record in processed)
            {
                record.Value["synced"] = true;
                record.Value["synced_at"] = executedAt;
            }
            lastRun["last_sync"] = executedAt;
            lastRun["runs"] = (lastRun["runs"]?.GetValue<int>() ?? 0) + 1;
            lastRun["metrics"] = metrics.DeepClone();
        }
        return new JsonObject
        {
            ["success"] = true,
            ["error"] = null,
            ["executed_at"] = executedAt,
            ["duration_ms"] = watch.ElapsedMilliseconds,
            ["processed_ids"] = new JsonArray(processed.Select(r => (JsonNode)r.Key).ToArray()),
            ["metrics"] = metrics
        };
    }
}
