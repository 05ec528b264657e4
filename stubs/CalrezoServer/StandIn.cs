// Part of the stand-in Calrezo API (see Program.cs): the app, its auth, errors, health and queue.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CalrezoServer;

/// <summary>In-memory state of the stand-in; each resource file adds its own part.</summary>
public sealed partial class Store
{
    public readonly DateTimeOffset StartedAt = DateTimeOffset.UtcNow;
    public readonly ConcurrentDictionary<string, string> AccessTokens = new();
    public readonly ConcurrentDictionary<string, JsonObject> Jobs = new();
    public readonly ConcurrentDictionary<string, long> RequestCounts = new();
    public readonly object Gate = new();

    // Shared resource stores, so that one resource's routes can read another's records.
    /// <summary>Products by iv_id.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> Products = new();
    /// <summary>Branches by iv_id.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> Branches = new();
    /// <summary>SKUs by iv_id + "|" + branch_iv_id.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> Skus = new();
    /// <summary>Customers by id (a GUID).</summary>
    public readonly ConcurrentDictionary<string, JsonObject> Customers = new();
    /// <summary>Offers by id.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> Offers = new();
    /// <summary>Orders by id.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> Orders = new();
}

public static partial class StandIn
{
    public const int QueueCapacity = 1000;

    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DictionaryKeyPolicy = JsonNamingPolicy.SnakeCaseLower
    };

    /// <summary>Builds the app; the caller starts it (--urls says where it listens).</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = Json.PropertyNamingPolicy;
            o.SerializerOptions.DictionaryKeyPolicy = Json.DictionaryKeyPolicy;
        });
        var app = builder.Build();
        var store = new Store();
        app.Use(async (context, next) =>
        {
            var path = context.Request.Path.Value ?? "";
            store.RequestCounts.AddOrUpdate(context.Request.Method + " " + path, 1, (_, n) => n + 1);
            if (!IsOpen(path) && !store.AccessTokens.ContainsKey(TokenOf(context) ?? ""))
            {
                await Error(401, "Missing or invalid access token").ExecuteAsync(context);
                return;
            }
            if (context.Request.Method == "POST" && IsAsync(context.Request))
            {
                await RunAsJob(context, next, store);
                return;
            }
            await next(context);
        });
        MapCore(app, store);
        MapAuth(app, store);
        MapProducts(app, store);
        MapCustomers(app, store);
        MapBranches(app, store);
        MapSkus(app, store);
        MapOffers(app, store);
        MapIntegrations(app, store);
        MapRawRoutes(app, store);
        MapCatalog(app, store);
        MapOrders(app, store);
        return app;
    }

    // Each resource's routes live in a file of their own that implements one of these.
    static partial void MapProducts(WebApplication app, Store store);
    static partial void MapCustomers(WebApplication app, Store store);
    static partial void MapBranches(WebApplication app, Store store);
    static partial void MapSkus(WebApplication app, Store store);
    static partial void MapOffers(WebApplication app, Store store);
    static partial void MapIntegrations(WebApplication app, Store store);
    static partial void MapRawRoutes(WebApplication app, Store store);
    static partial void MapCatalog(WebApplication app, Store store);
    static partial void MapOrders(WebApplication app, Store store);

    private static bool IsOpen(string path) =>
        path is "/api/v1/ping" or "/api/v1/health" or "/api/v1/auth/login" or "/api/v1/auth/refresh";

    private static bool IsAsync(HttpRequest request) =>
        request.Headers["Prefer"].ToString().Contains("respond-async", StringComparison.OrdinalIgnoreCase) ||
        request.Query["async"] == "true" || request.Path == "/api/v1/auth/resilient/generate";

    public static string? TokenOf(HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.Ordinal) ? header.Substring(7).Trim() : null;
    }

    /// <summary>An error body as the client's error parser reads it.</summary>
    public static IResult Error(int status, string message, params (string Field, string Message)[] details)
    {
        var body = new JsonObject
        {
            ["error"] = message,
            ["request_id"] = Guid.NewGuid().ToString("N")
        };
        if (details.Length > 0)
            body["details"] = new JsonArray(details.Select(d => (JsonNode)new JsonObject { ["field"] = d.Field, ["message"] = d.Message }).ToArray());
        return Results.Json(body, statusCode: status);
    }

    public static string Now() => DateTimeOffset.UtcNow.ToString("o");

    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    /// <summary>A JWT is three base64url parts, the first two of them JSON.</summary>
    public static bool IsWellFormedJwt(string? jwt)
    {
        var parts = jwt?.Split('.');
        if (parts is not { Length: 3 } || parts.Any(p => p.Length == 0))
            return false;
        try
        {
            foreach (var part in parts.Take(2))
            {
                var text = part.Replace('-', '+').Replace('_', '/');
                text = text.PadRight(text.Length + (4 - text.Length % 4) % 4, '=');
                JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
            }
            return true;
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Runs the POST as a queued job: the endpoint's own answer becomes the job's result a moment
    /// later, and the caller gets 202 with the job to poll.
    /// </summary>
    private static async Task RunAsJob(HttpContext context, RequestDelegate next, Store store)
    {
        var id = Guid.NewGuid().ToString("N");
        var job = new JsonObject
        {
            ["job_id"] = id,
            ["status"] = "in_progress",
            ["type"] = context.Request.Path.Value,
            ["created"] = Now(),
            ["started_at"] = Now()
        };
        store.Jobs[id] = job;
        var original = context.Response.Body;
        using var buffer = new MemoryStream();
        context.Response.Body = buffer;
        try
        {
            await next(context);
        }
        finally
        {
            context.Response.Body = original;
        }
        var text = Encoding.UTF8.GetString(buffer.ToArray());
        JsonNode? result = null;
        try { result = text.Length > 0 ? JsonNode.Parse(text) : null; } catch (JsonException) { result = text; }
        var status = context.Response.StatusCode;
        // The job finishes a moment after it was accepted, as a queue's would.
        _ = Task.Delay(200).ContinueWith(_ =>
        {
            lock (store.Gate)
            {
                job["status"] = status >= 400 ? "failed" : "completed";
                job["completed_at"] = Now();
                job["result"] = result is JsonObject ? result : new JsonObject { ["value"] = result };
                if (status >= 400)
                    job["error"] = result?["error"]?.GetValue<string>() ?? $"status {status}";
            }
        });
        context.Response.Clear();
        context.Response.StatusCode = 202;
        await context.Response.WriteAsJsonAsync(new JsonObject
        {
            ["job_id"] = id,
            ["status"] = "pending",
            ["message"] = "Accepted for processing",
            ["status_url"] = $"/api/v1/jobs/{id}"
        });
    }

    private static void MapCore(WebApplication app, Store store)
    {
        var version = typeof(StandIn).Assembly.GetName().Version?.ToString() ?? "1.0.0";

        app.MapPost("/api/v1/auth/login", async (HttpContext context) =>
        {
            var body = await ReadObject(context.Request);
            var jwt = body?["token"]?.GetValue<string>() ?? TokenOf(context);
            return IsWellFormedJwt(jwt) ? Results.Json(IssueTokens(store)) : Error(401, "Invalid token: a JWT is expected");
        });

        app.MapGet("/api/v1/health", () => Results.Json(new JsonObject
        {
            ["status"] = "healthy",
            ["version"] = version,
            ["environment"] = app.Environment.EnvironmentName,
            ["timestamp"] = Now()
        }));

        app.MapGet("/api/v1/health/system", () => Results.Json(new JsonObject
        {
            ["status"] = "healthy",
            ["version"] = version,
            ["environment"] = app.Environment.EnvironmentName,
            ["uptime_seconds"] = Math.Round((DateTimeOffset.UtcNow - store.StartedAt).TotalSeconds, 3),
            ["system_health"] = new JsonObject
            {
                ["status"] = "healthy",
                ["started"] = true,
                ["initialized"] = true,
                ["timestamp"] = Now(),
                ["details"] = new JsonObject
                {
                    ["requests_total"] = store.RequestCounts.Values.Sum(),
                    ["active_tokens"] = store.AccessTokens.Count
                }
            }
        }));

        app.MapGet("/api/v1/ping", () => Results.Json(new JsonObject { ["message"] = "pong", ["timestamp"] = Now() }));

        app.MapGet("/api/v1/telemetry", () =>
        {
            var routes = new JsonObject();
            foreach (var pair in store.RequestCounts.OrderBy(p => p.Key))
                routes[pair.Key] = pair.Value;
            return Results.Json(new JsonObject
            {
                ["started_at"] = store.StartedAt.ToString("o"),
                ["uptime_seconds"] = Math.Round((DateTimeOffset.UtcNow - store.StartedAt).TotalSeconds, 3),
                ["requests_total"] = store.RequestCounts.Values.Sum(),
                ["requests_by_route"] = routes
            });
        });

        app.MapGet("/api/v1/queue/metrics", () =>
        {
            var statuses = store.Jobs.Values.Select(j => j["status"]!.GetValue<string>()).ToList();
            return Results.Json(new JsonObject
            {
                ["pending"] = statuses.Count(s => s == "pending"),
                ["enqueued"] = statuses.Count,
                ["processed"] = statuses.Count(s => s == "completed"),
                ["failed"] = statuses.Count(s => s == "failed"),
                ["in_progress"] = statuses.Count(s => s == "in_progress"),
                ["capacity"] = QueueCapacity
            });
        });

        app.MapGet("/api/v1/jobs/{id}", (string id) =>
        {
            if (!store.Jobs.TryGetValue(id, out var job))
                return Error(404, $"Job '{id}' not found");
            lock (store.Gate)
                return Results.Json(job.DeepClone());
        });
    }

    /// <summary>Reads a JSON object body; null when the body is empty.</summary>
    public static async Task<JsonObject?> ReadObject(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text) as JsonObject;
    }
}
