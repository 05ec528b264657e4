// Part of the stand-in Calrezo API (see Program.cs): the auth routes beside login.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace CalrezoServer;

public sealed partial class Store
{
    /// <summary>Resilient codes by code.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> ResilientCodes = new();
}

public static partial class StandIn
{
    private const int TokenLifetimeSeconds = 3600;

    private static JsonObject IssueTokens(Store store)
    {
        var access = NewToken();
        var refresh = NewToken();
        store.AccessTokens[access] = refresh;
        return new JsonObject
        {
            ["access_token"] = access,
            ["refresh_token"] = refresh,
            ["token_type"] = "Bearer",
            ["expires_in"] = TokenLifetimeSeconds
        };
    }

    private static void MapAuth(WebApplication app, Store store)
    {
        app.MapGet("/api/v1/auth/credentials", () => Results.Json(new JsonObject
        {
            ["token_type"] = "Bearer",
            ["login_url"] = "/api/v1/auth/login",
            ["refresh_url"] = "/api/v1/auth/refresh",
            ["expires_in"] = TokenLifetimeSeconds,
            ["methods"] = new JsonArray("jwt", "refresh_token", "resilient_code")
        }));

        app.MapPost("/api/v1/auth/logout", (HttpContext context) =>
        {
            var revoked = store.AccessTokens.TryRemove(TokenOf(context)!, out _);
            return Results.Json(new JsonObject { ["success"] = revoked, ["message"] = "Logged out" });
        });

        app.MapPost("/api/v1/auth/refresh", async (HttpContext context) =>
        {
            var refresh = (await ReadObject(context.Request))?["refresh_token"]?.GetValue<string>();
            var session = store.AccessTokens.FirstOrDefault(p => p.Value == refresh);
            if (refresh == null || session.Key == null)
                return Error(401, "Unknown refresh token", ("refresh_token", "is not valid"));
            store.AccessTokens.TryRemove(session.Key, out _);
            return Results.Json(IssueTokens(store));
        });

        app.MapPost("/api/v1/auth/resilient/generate", async (HttpContext context) =>
        {
            var clientId = (await ReadObject(context.Request))?["client_id"]?.GetValue<string>();
            if (string.IsNullOrWhiteSpace(clientId))
                return Error(400, "client_id is required", ("client_id", "is required"));
            var code = new JsonObject { ["code"] = NewToken(), ["client_id"] = clientId, ["created"] = Now(), ["revoked"] = false };
            store.ResilientCodes[code["code"]!.GetValue<string>()] = code;
            return Results.Json(code.DeepClone());
        });

        app.MapPost("/api/v1/auth/resilient/revoke", async (HttpContext context) =>
        {
            var code = (await ReadObject(context.Request))?["code"]?.GetValue<string>() ?? "";
            if (!store.ResilientCodes.TryGetValue(code, out var entry) || entry["revoked"]!.GetValue<bool>())
                return Error(404, "Unknown or revoked code", ("code", "is not active"));
            entry["revoked"] = true;
            return Results.Json(new JsonObject { ["code"] = code, ["revoked"] = true });
        });

        app.MapGet("/api/v1/auth/status", (HttpContext context) => Results.Json(new JsonObject
        {
            ["authenticated"] = store.AccessTokens.ContainsKey(TokenOf(context) ?? ""),
            ["active_sessions"] = store.AccessTokens.Count,
            ["active_resilient_codes"] = store.ResilientCodes.Values.Count(c => !c["revoked"]!.GetValue<bool>()),
            ["methods"] = new JsonObject { ["jwt"] = true, ["refresh_token"] = true, ["resilient_code"] = true }
        }));
    }
}
