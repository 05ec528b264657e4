// Part of the stand-in Calrezo API (see Program.cs): an order's shipments, shipping apps and rates.
using System.Text.Json.Nodes;

namespace CalrezoServer;

public static partial class StandIn
{
    private static void MapShipments(WebApplication app, Store store)
    {
        const string Order = "/api/v1/orders/{id}";

        app.MapGet(Order + "/shipments", (string id) =>
        {
            if (OrderKit.Find(store, id) is not { } order)
                return Error(404, $"Order '{id}' not found");
            lock (store.Gate)
                return Results.Json(new JsonObject
                {
                    ["success"] = true,
                    ["data"] = new JsonArray(store.Shipments.Values.Where(s => OrderKit.Str(s["order_id"]) == OrderKit.Str(order["id"]))
                        .OrderBy(s => OrderKit.Str(s["created"])).Select(s => s.DeepClone()).ToArray())
                });
        });

        app.MapPost(Order + "/shipments", async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            if (OrderKit.Find(store, id) is not { } order)
                return Error(404, $"Order '{id}' not found");
            if (OrderKit.Str(body["shipping_app"]) is not { } appKey)
                return Error(400, "Invalid shipment", ("shipping_app", "is required"));
            if (ShippingRates(order).FirstOrDefault(r => OrderKit.Str(r["app"]) == appKey) is not { } rate)
                return Error(400, "Invalid shipment", ("shipping_app", $"'{appKey}' does not ship this order"));
            var now = Now();
            var shipment = new JsonObject
            {
                ["shipment_id"] = "shp_" + Guid.NewGuid().ToString("N")[..16],
                ["order_id"] = OrderKit.Str(order["id"]),
                ["shipping_app"] = appKey,
                ["status"] = "created",
                ["shipping_amount"] = body["shipping_amount"]?.DeepClone() ?? rate["amount"]!.DeepClone(),
                ["currency"] = OrderKit.Str(order["currency"]),
                ["tracking_number"] = OrderKit.Str(body["tracking_number"]),
                ["documents"] = new JsonArray(),
                ["created"] = now,
                ["updated"] = now
            };
            lock (store.Gate)
                store.Shipments[OrderKit.Str(shipment["shipment_id"])!] = shipment;
            return Results.Json(new JsonObject { ["success"] = true, ["data"] = shipment.DeepClone() }, statusCode: 201);
        });

        MapShipmentAction(app, store, "cancel", (shipment, body) =>
        {
            if (OrderKit.Str(shipment["status"]) == "cancelled")
                return Error(409, "Shipment is already cancelled");
            shipment["status"] = "cancelled";
            shipment["cancel_reason"] = OrderKit.Str(body["reason"]);
            return null;
        });

        MapShipmentAction(app, store, "confirm-absent", (shipment, _) =>
        {
            if (OrderKit.Str(shipment["status"]) == "cancelled")
                return Error(409, "Shipment is cancelled");
            shipment["status"] = "recipient_absent";
            shipment["absent_confirmed_at"] = Now();
            return null;
        });

        MapShipmentAction(app, store, "documents", (shipment, body) =>
        {
            ((JsonArray)shipment["documents"]!).Add(new JsonObject
            {
                ["document_id"] = "doc_" + Guid.NewGuid().ToString("N")[..12],
                ["type"] = OrderKit.Str(body["type"]) ?? "label",
                ["format"] = "pdf",
                ["created"] = Now()
            });
            return null;
        });

        MapShipmentAction(app, store, "refresh", (shipment, _) =>
        {
            shipment["last_refreshed_at"] = Now();
            return null;
        });

        app.MapGet(Order + "/shipping-apps", (string id) =>
        {
            if (OrderKit.Find(store, id) is not { } order)
                return Error(404, $"Order '{id}' not found");
            var apps = ShippingApps(OrderKit.Str(order["currency"]));
            return Results.Json(new JsonObject
            {
                ["success"] = true,
                ["data"] = new JsonArray(apps.Select(a => (JsonNode)new JsonObject { ["key"] = a["key"]!.DeepClone(), ["name"] = a["name"]!.DeepClone() }).ToArray())
            });
        });

        app.MapPost(Order + "/shipping-rates", (string id) =>
        {
            if (OrderKit.Find(store, id) is not { } order)
                return Error(404, $"Order '{id}' not found");
            lock (store.Gate)
                return Results.Json(new JsonObject
                {
                    ["success"] = true,
                    ["data"] = new JsonObject { ["order_id"] = OrderKit.Str(order["id"]), ["rates"] = new JsonArray(ShippingRates(order).ToArray()) }
                });
        });
    }

    /// <summary>POST {order}/shipments/{sid}/{action}: the action changes the stored shipment or refuses with an error.</summary>
    private static void MapShipmentAction(WebApplication app, Store store, string action, Func<JsonObject, JsonObject, IResult?> apply)
    {
        app.MapPost($"/api/v1/orders/{{id}}/shipments/{{shipmentId}}/{action}", async (string id, string shipmentId, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            lock (store.Gate)
            {
                if (OrderKit.Find(store, id) is not { } order || !store.Shipments.TryGetValue(shipmentId, out var shipment) ||
                    OrderKit.Str(shipment["order_id"]) != OrderKit.Str(order["id"]))
                    return Error(404, $"Shipment '{shipmentId}' of order '{id}' not found");
                if (apply(shipment, body) is { } refused)
                    return refused;
                shipment["updated"] = Now();
                return Results.Json(new JsonObject { ["success"] = true, ["data"] = shipment.DeepClone() });
            }
        });
    }

    /// <summary>The enabled shipping providers of the settings file that ship in this currency.</summary>
    private static IEnumerable<JsonObject> ShippingApps(string? currency) =>
        ConfiguredProviders("shipping").Where(p => (p["currencies"] as JsonArray)?.Any(c => OrderKit.Str(c) == currency) == true);

    /// <summary>Each app's rate: its base plus a fee per item, nothing from its free_over total on.</summary>
    private static IEnumerable<JsonNode> ShippingRates(JsonObject order)
    {
        var items = (order["products"] as JsonArray)?.Sum(i => OrderKit.Num(i?["quantity"])) ?? 0;
        return ShippingApps(OrderKit.Str(order["currency"])).Select(a =>
        {
            var rate = a["rate"]!;
            var free = rate["free_over"] is { } over && OrderKit.Num(order["total_amount"]) >= OrderKit.Num(over);
            return (JsonNode)new JsonObject
            {
                ["app"] = OrderKit.Str(a["key"]),
                ["name"] = OrderKit.Str(a["name"]),
                ["amount"] = free ? 0 : Math.Round(OrderKit.Num(rate["base"]) + OrderKit.Num(rate["per_item"]) * items, 3),
                ["currency"] = OrderKit.Str(order["currency"])
            };
        });
    }
}
