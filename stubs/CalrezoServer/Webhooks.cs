// Part of the stand-in Calrezo API (see Program.cs): webhook subscriptions and their recorded deliveries.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace CalrezoServer;

public sealed partial class Store
{
    /// <summary>Webhook subscriptions by id (each keeps its secret).</summary>
    public readonly ConcurrentDictionary<string, JsonObject> WebhookSubscriptions = new();
    /// <summary>Recorded webhook deliveries by delivery_id; the stand-in posts nowhere.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> WebhookDeliveries = new();
    public long WebhookSeq;
}

public static partial class StandIn
{
    private static void MapWebhooks(WebApplication app, Store store)
    {
        const string Subscriptions = "/api/v1/webhook-subscriptions";

        app.MapGet(Subscriptions, () =>
        {
            lock (store.Gate)
                return Results.Json(new JsonObject
                {
                    ["success"] = true,
                    ["data"] = new JsonArray(store.WebhookSubscriptions.Values.OrderBy(s => OrderKit.Str(s["created"])).Select(s => (JsonNode)WithoutSecret(s)).ToArray())
                });
        });

        app.MapPost(Subscriptions, async (HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            if (SubscriptionErrors(body, creating: true) is { Length: > 0 } errors)
                return Error(400, "Invalid webhook subscription", errors);
            lock (store.Gate)
            {
                if (store.WebhookSubscriptions.Values.Any(s => OrderKit.Str(s["url"]) == OrderKit.Str(body["url"])))
                    return Error(409, $"A subscription for '{OrderKit.Str(body["url"])}' already exists", ("url", "already subscribed"));
                var now = Now();
                var subscription = new JsonObject
                {
                    ["id"] = "whs_" + Guid.NewGuid().ToString("N")[..20],
                    ["url"] = OrderKit.Str(body["url"]),
                    ["events"] = body["events"]!.DeepClone(),
                    ["description"] = OrderKit.Str(body["description"]),
                    ["active"] = body["active"]?.GetValue<bool>() ?? true,
                    ["secret"] = "whsec_" + NewToken(),
                    ["created"] = now,
                    ["updated"] = now
                };
                store.WebhookSubscriptions[OrderKit.Str(subscription["id"])!] = subscription;
                return Results.Json(new JsonObject { ["success"] = true, ["data"] = subscription.DeepClone() }, statusCode: 201);
            }
        });

        app.MapGet(Subscriptions + "/{id}", (string id) =>
        {
            lock (store.Gate)
                return store.WebhookSubscriptions.TryGetValue(id, out var s)
                    ? Results.Json(new JsonObject { ["success"] = true, ["data"] = WithoutSecret(s) })
                    : Error(404, $"Webhook subscription '{id}' not found");
        });

        app.MapMethods(Subscriptions + "/{id}", new[] { "PATCH" }, async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            if (SubscriptionErrors(body, creating: false) is { Length: > 0 } errors)
                return Error(400, "Invalid webhook subscription", errors);
            lock (store.Gate)
            {
                if (!store.WebhookSubscriptions.TryGetValue(id, out var subscription))
                    return Error(404, $"Webhook subscription '{id}' not found");
                foreach (var field in new[] { "url", "events", "description", "active" })
                    if (body.ContainsKey(field))
                        subscription[field] = body[field]?.DeepClone();
                subscription["updated"] = Now();
                return Results.Json(new JsonObject { ["success"] = true, ["data"] = WithoutSecret(subscription) });
            }
        });

        app.MapDelete(Subscriptions + "/{id}", (string id) =>
        {
            lock (store.Gate)
            {
                if (!store.WebhookSubscriptions.TryRemove(id, out _))
                    return Error(404, $"Webhook subscription '{id}' not found");
                foreach (var delivery in store.WebhookDeliveries.Values.Where(d => OrderKit.Str(d["subscription_id"]) == id).ToList())
                    store.WebhookDeliveries.TryRemove(OrderKit.Str(delivery["delivery_id"])!, out _);
                return Results.Json(new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["id"] = id, ["deleted"] = true } });
            }
        });

        app.MapGet(Subscriptions + "/{id}/deliveries", (string id, HttpRequest request) =>
        {
            string? status = request.Query["status"];
            var limit = int.TryParse(request.Query["limit"], out var l) ? l : 50;
            lock (store.Gate)
            {
                if (!store.WebhookSubscriptions.ContainsKey(id))
                    return Error(404, $"Webhook subscription '{id}' not found");
                var deliveries = store.WebhookDeliveries.Values.Where(d => OrderKit.Str(d["subscription_id"]) == id && OrderKit.Is(d, "status", status))
                    .OrderByDescending(d => OrderKit.Num(d["sequence"])).ToList();
                return Results.Json(new JsonObject
                {
                    ["success"] = true,
                    ["data"] = new JsonArray(deliveries.Take(limit).Select(d => d.DeepClone()).ToArray()),
                    ["total"] = deliveries.Count
                });
            }
        });

        app.MapPost(Subscriptions + "/{id}/deliveries/{deliveryId}/replay", (string id, string deliveryId) =>
        {
            lock (store.Gate)
            {
                if (!store.WebhookSubscriptions.TryGetValue(id, out var subscription) || !store.WebhookDeliveries.TryGetValue(deliveryId, out var original) ||
                    OrderKit.Str(original["subscription_id"]) != id)
                    return Error(404, $"Delivery '{deliveryId}' of subscription '{id}' not found");
                var attempt = RecordDelivery(store, subscription, OrderKit.Str(original["event"])!, OrderKit.Str(original["payload"])!);
                attempt["replay_of"] = deliveryId;
                attempt["attempt"] = OrderKit.Num(original["attempt"]) + 1;
                return Results.Json(new JsonObject { ["success"] = true, ["data"] = attempt.DeepClone() }, statusCode: 201);
            }
        });

        app.MapPost(Subscriptions + "/{id}/rotate-secret", (string id) =>
        {
            lock (store.Gate)
            {
                if (!store.WebhookSubscriptions.TryGetValue(id, out var subscription))
                    return Error(404, $"Webhook subscription '{id}' not found");
                subscription["secret"] = "whsec_" + NewToken();
                subscription["updated"] = Now();
                return Results.Json(new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["id"] = id, ["secret"] = OrderKit.Str(subscription["secret"]), ["rotated_at"] = OrderKit.Str(subscription["updated"]) } });
            }
        });

        app.MapPost(Subscriptions + "/{id}/test", async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            lock (store.Gate)
            {
                if (!store.WebhookSubscriptions.TryGetValue(id, out var subscription))
                    return Error(404, $"Webhook subscription '{id}' not found");
                var eventName = OrderKit.Str(body["event"]) ?? OrderKit.Str(subscription["events"]?[0]) ?? "webhook.test";
                var payload = new JsonObject
                {
                    ["id"] = "evt_" + Guid.NewGuid().ToString("N")[..20],
                    ["event"] = eventName,
                    ["test"] = true,
                    ["created"] = Now(),
                    ["data"] = body["data"]?.DeepClone() ?? new JsonObject { ["subscription_id"] = id }
                };
                var delivery = RecordDelivery(store, subscription, eventName, payload.ToJsonString());
                return Results.Json(new JsonObject { ["success"] = true, ["data"] = delivery.DeepClone() }, statusCode: 201);
            }
        });
    }

    /// <summary>A subscription as reads show it: without its secret.</summary>
    private static JsonObject WithoutSecret(JsonObject subscription)
    {
        var view = (JsonObject)subscription.DeepClone();
        view.Remove("secret");
        return view;
    }

    private static (string Field, string Message)[] SubscriptionErrors(JsonObject body, bool creating)
    {
        var errors = new List<(string, string)>();
        if ((creating || body.ContainsKey("url")) &&
            !(Uri.TryCreate(OrderKit.Str(body["url"]), UriKind.Absolute, out var url) && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps)))
            errors.Add(("url", "must be an absolute http(s) URL"));
        if ((creating || body.ContainsKey("events")) && body["events"] is not JsonArray { Count: > 0 })
            errors.Add(("events", "must name at least one event"));
        return errors.ToArray();
    }

    /// <summary>
    /// Records one delivery attempt of a payload, signed with the subscription's current secret
    /// (signature = "sha256=" + hex HMAC-SHA256 of the payload text). Nothing is sent: it stays pending.
    /// </summary>
    private static JsonObject RecordDelivery(Store store, JsonObject subscription, string eventName, string payload)
    {
        var signature = HMACSHA256.HashData(Encoding.UTF8.GetBytes(OrderKit.Str(subscription["secret"])!), Encoding.UTF8.GetBytes(payload));
        var delivery = new JsonObject
        {
            ["delivery_id"] = "whd_" + Guid.NewGuid().ToString("N")[..20],
            ["subscription_id"] = OrderKit.Str(subscription["id"]),
            ["event"] = eventName,
            ["url"] = OrderKit.Str(subscription["url"]),
            ["payload"] = payload,
            ["signature"] = "sha256=" + Convert.ToHexString(signature).ToLowerInvariant(),
            ["status"] = "pending",
            ["attempt"] = 1,
            ["sequence"] = Interlocked.Increment(ref store.WebhookSeq),
            ["created"] = Now()
        };
        store.WebhookDeliveries[OrderKit.Str(delivery["delivery_id"])!] = delivery;
        return delivery;
    }
}
