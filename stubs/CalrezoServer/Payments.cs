// Part of the stand-in Calrezo API (see Program.cs): payments, payment providers and pay links.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace CalrezoServer;

public sealed partial class Store
{
    /// <summary>Payments by payment_id.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> Payments = new();
    /// <summary>Pay links by id.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> Paylinks = new();
}

public static partial class StandIn
{
    private static readonly Lazy<JsonArray> ProviderSettings = new(() =>
        JsonNode.Parse(File.ReadAllText(SettingsPath))?["providers"] as JsonArray ?? new JsonArray());

    /// <summary>The enabled providers of one type ("payment" or "shipping") in the settings file.</summary>
    private static IEnumerable<JsonObject> ConfiguredProviders(string type) =>
        ProviderSettings.Value.OfType<JsonObject>().Where(p => OrderKit.Str(p["type"]) == type && p["enabled"]?.GetValue<bool>() == true);

    private static JsonObject? PaymentProvider(string? key) => ConfiguredProviders("payment").FirstOrDefault(p => OrderKit.Str(p["key"]) == key);

    private static void MapPayments(WebApplication app, Store store)
    {
        app.MapPost("/api/v1/payments/orders", async (HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            if (OrderKit.Str(body["order_id"]) is not { } orderId)
                return Error(400, "Invalid payment", ("order_id", "is required"));
            var key = OrderKit.Str(body["provider"]) ?? OrderKit.Str(ConfiguredProviders("payment").FirstOrDefault()?["key"]);
            if (PaymentProvider(key) is not { } provider)
                return Error(400, "Invalid payment", ("provider", $"'{key}' is not an enabled payment provider"));
            lock (store.Gate)
            {
                if (OrderKit.Find(store, orderId) is not { } order)
                    return Error(404, $"Order '{orderId}' not found");
                if (OrderKit.Str(order["payment_status"]) == "completed")
                    return Error(409, $"Order '{orderId}' is already paid");
                var id = Guid.NewGuid().ToString("N");
                var now = Now();
                var payment = new JsonObject
                {
                    ["payment_id"] = id,
                    ["order_id"] = OrderKit.Str(order["id"]),
                    ["provider"] = key,
                    ["method"] = OrderKit.Str(body["method"]) ?? OrderKit.Str(provider["methods"]?[0]),
                    ["amount"] = OrderKit.Num(order["total_amount"]),
                    ["currency"] = OrderKit.Str(order["currency"]),
                    ["status"] = "pending",
                    ["transaction"] = new JsonObject { ["id"] = "txn_" + id[..16], ["url"] = $"{OrderKit.Str(provider["config"]?["checkout_url"])}/{id}" },
                    ["created"] = now,
                    ["updated"] = now
                };
                store.Payments[id] = payment;
                return Results.Json(new JsonObject { ["success"] = true, ["data"] = payment.DeepClone() }, statusCode: 201);
            }
        });

        app.MapGet("/api/v1/payments/orders/{id}", (string id) =>
        {
            if (!store.Payments.TryGetValue(id, out var payment))
                return Error(404, $"Payment '{id}' not found");
            lock (store.Gate)
                return Results.Json(new JsonObject { ["success"] = true, ["data"] = payment.DeepClone() });
        });

        // {id} is the order: its pending payment (or the body's payment_id) completes and the order follows.
        app.MapPost("/api/v1/payments/orders/{id}/confirm", async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            lock (store.Gate)
            {
                if (OrderKit.Find(store, id) is not { } order)
                    return Error(404, $"Order '{id}' not found");
                var wanted = OrderKit.Str(body["payment_id"]);
                var payment = store.Payments.Values.Where(p => OrderKit.Str(p["order_id"]) == OrderKit.Str(order["id"]) &&
                        OrderKit.Str(p["status"]) == "pending" && (wanted == null || OrderKit.Str(p["payment_id"]) == wanted))
                    .OrderByDescending(p => OrderKit.Str(p["created"])).FirstOrDefault();
                if (payment == null)
                    return Error(409, $"Order '{id}' has no pending payment to confirm");
                payment["status"] = "completed";
                payment["updated"] = Now();
                OrderKit.SetStatus(store, order, new JsonObject
                {
                    ["payment_status"] = "completed",
                    ["order_status"] = OrderKit.Str(order["order_status"]) == "pending" ? "confirmed" : null,
                    ["notes"] = $"payment {OrderKit.Str(payment["payment_id"])} confirmed"
                });
                return Results.Json(new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["order"] = order.DeepClone(), ["payment"] = payment.DeepClone() } });
            }
        });

        app.MapGet("/api/v1/payments/status", () =>
        {
            List<JsonObject> payments;
            lock (store.Gate)
                payments = store.Payments.Values.Select(p => (JsonObject)p.DeepClone()).ToList();
            return Results.Json(new JsonObject
            {
                ["success"] = true,
                ["data"] = new JsonObject
                {
                    ["providers"] = new JsonArray(ProviderSettings.Value.OfType<JsonObject>().Where(p => OrderKit.Str(p["type"]) == "payment").Select(p =>
                    {
                        var own = payments.Where(x => OrderKit.Str(x["provider"]) == OrderKit.Str(p["key"])).ToList();
                        return (JsonNode)new JsonObject
                        {
                            ["provider"] = OrderKit.Str(p["key"]),
                            ["status"] = p["enabled"]?.GetValue<bool>() == true ? "operational" : "disabled",
                            ["payments_total"] = own.Count,
                            ["payments_completed"] = own.Count(x => OrderKit.Str(x["status"]) == "completed")
                        };
                    }).ToArray()),
                    ["checked_at"] = Now()
                }
            });
        });

        app.MapGet("/api/v1/providers", () => Results.Json(new JsonObject
        {
            ["success"] = true,
            ["data"] = new JsonArray(ConfiguredProviders("payment").Select(p => (JsonNode)new JsonObject
            {
                ["key"] = OrderKit.Str(p["key"]),
                ["name"] = OrderKit.Str(p["name"]),
                ["methods"] = p["methods"]?.DeepClone(),
                ["currencies"] = p["currencies"]?.DeepClone()
            }).ToArray())
        }));

        app.MapGet("/api/v1/providers/config/{provider}", (string provider) => PaymentProvider(provider) is { } p
            ? Results.Json(new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["provider"] = provider, ["config"] = p["config"]?.DeepClone() } })
            : Error(404, $"No access to provider '{provider}'"));

        MapPaylinks(app, store);
    }

    private static void MapPaylinks(WebApplication app, Store store)
    {
        const string Paylinks = "/api/v1/providers/paylinks";

        app.MapGet(Paylinks, (HttpRequest request) =>
        {
            string? provider = request.Query["provider"], orgApp = request.Query["org_app_id"];
            lock (store.Gate)
            {
                var links = store.Paylinks.Values.Where(l => OrderKit.Is(l, "provider", provider) && OrderKit.Is(l, "org_app_id", orgApp))
                    .OrderBy(l => OrderKit.Str(l["created"])).Select(l => l.DeepClone()).ToArray();
                return Results.Json(new JsonObject { ["success"] = true, ["data"] = new JsonArray(links), ["total"] = links.Length });
            }
        });

        app.MapPost(Paylinks, async (HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            var provider = PaymentProvider(OrderKit.Str(body["provider"]));
            var errors = new List<(string, string)>();
            if (provider == null)
                errors.Add(("provider", "must name an enabled payment provider"));
            if (OrderKit.Num(body["amount"]) <= 0)
                errors.Add(("amount", "must be greater than 0"));
            if (errors.Count > 0)
                return Error(400, "Invalid pay link", errors.ToArray());
            var id = "pl_" + Guid.NewGuid().ToString("N")[..20];
            var now = Now();
            var link = new JsonObject
            {
                ["id"] = id,
                ["provider"] = OrderKit.Str(body["provider"]),
                ["org_app_id"] = OrderKit.Str(body["org_app_id"]),
                ["amount"] = OrderKit.Num(body["amount"]),
                ["currency"] = OrderKit.Str(body["currency"]) ?? OrderKit.Str(provider!["currencies"]?[0]),
                ["description"] = OrderKit.Str(body["description"]),
                ["status"] = "active",
                ["url"] = $"{OrderKit.Str(provider!["config"]?["checkout_url"])}/{id}",
                ["created"] = now,
                ["updated"] = now
            };
            store.Paylinks[id] = link;
            return Results.Json(new JsonObject { ["success"] = true, ["data"] = link.DeepClone() }, statusCode: 201);
        });

        app.MapGet(Paylinks + "/{id}", (string id) =>
        {
            if (!store.Paylinks.TryGetValue(id, out var link))
                return Error(404, $"Pay link '{id}' not found");
            lock (store.Gate)
                return Results.Json(new JsonObject { ["success"] = true, ["data"] = link.DeepClone() });
        });

        MapPaylinkAction(app, store, "cancel", (link, _) =>
        {
            link["status"] = "cancelled";
            return null;
        });

        MapPaylinkAction(app, store, "capture", (link, body) =>
        {
            var amount = body["amount"] is null ? OrderKit.Num(link["amount"]) : OrderKit.Num(body["amount"]);
            if (amount <= 0 || amount > OrderKit.Num(link["amount"]))
                return Error(400, "Invalid capture", ("amount", "must be above 0 and at most the link's amount"));
            link["status"] = "captured";
            link["captured_amount"] = amount;
            return null;
        });
    }

    /// <summary>POST paylinks/{id}/{action} on an active link; a link already cancelled or captured gives 409.</summary>
    private static void MapPaylinkAction(WebApplication app, Store store, string action, Func<JsonObject, JsonObject, IResult?> apply)
    {
        app.MapPost($"/api/v1/providers/paylinks/{{id}}/{action}", async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            lock (store.Gate)
            {
                if (!store.Paylinks.TryGetValue(id, out var link))
                    return Error(404, $"Pay link '{id}' not found");
                if (OrderKit.Str(link["status"]) != "active")
                    return Error(409, $"Pay link '{id}' is {OrderKit.Str(link["status"])}");
                if (apply(link, body) is { } refused)
                    return refused;
                link["updated"] = Now();
                return Results.Json(new JsonObject { ["success"] = true, ["data"] = link.DeepClone() });
            }
        });
    }
}
