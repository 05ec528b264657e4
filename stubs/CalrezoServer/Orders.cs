// Part of the stand-in Calrezo API (see Program.cs): orders, their feed, reports and shipments.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace CalrezoServer;

public sealed partial class Store
{
    /// <summary>The order feed's position: every order change takes the next number.</summary>
    public long OrderSeq;
    /// <summary>The feed position of each order's last change, by order id.</summary>
    public readonly ConcurrentDictionary<string, long> OrderChanges = new();
    /// <summary>Shipments by shipment_id.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> Shipments = new();
}

public static partial class StandIn
{
    static partial void MapOrders(WebApplication app, Store store)
    {
        app.MapGet("/api/v1/orders", (HttpRequest request) =>
        {
            var q = request.Query;
            string? currency = q["currency"];
            if (currency != null && !OrderKit.Currencies.Contains(currency))
                return Error(400, $"Invalid currency: {currency}", ("currency", "is not a configured currency"));
            var from = OrderKit.Date(q["from"], false);
            var to = OrderKit.Date(q["to"], true);
            double? min = double.TryParse(q["min_amount"], CultureInfo.InvariantCulture, out var m1) ? m1 : null;
            double? max = double.TryParse(q["max_amount"], CultureInfo.InvariantCulture, out var m2) ? m2 : null;
            string? email = q["customer_email"], search = q["search"];
            var list = OrderKit.Snapshot(store).Where(o =>
                OrderKit.Is(o, "order_status", q["status"]) && OrderKit.Is(o, "payment_status", q["payment_status"]) &&
                OrderKit.Is(o, "fulfillment_status", q["fulfillment_status"]) && OrderKit.Is(o, "source", q["source"]) &&
                OrderKit.Is(o, "currency", currency) &&
                (email == null || OrderKit.Contains(o, email, "customer_email")) &&
                (search == null || OrderKit.Contains(o, search, "order_number", "customer_email", "customer_name")) &&
                (from == null || OrderKit.Date(OrderKit.Str(o["created"]), false) >= from) &&
                (to == null || OrderKit.Date(OrderKit.Str(o["created"]), false) <= to) &&
                (min == null || OrderKit.Num(o["total_amount"]) >= min) &&
                (max == null || OrderKit.Num(o["total_amount"]) <= max)).ToList();
            list.Sort(OrderKit.Comparer(q["sort"].ToString() is { Length: > 0 } s ? s : "-created"));
            var page = Math.Max(1, int.TryParse(q["page"], out var p) ? p : 1);
            var limit = Math.Clamp(int.TryParse(q["limit"], out var l) ? l : 50, 1, 1000);
            var items = new JsonArray(list.Skip((page - 1) * limit).Take(limit).Select(o => (JsonNode)OrderKit.View(store, o, q["include"])).ToArray());
            var pages = (list.Count + limit - 1) / limit;
            if (q["format"] == "hal")
            {
                var links = new JsonObject { ["self"] = new JsonObject { ["href"] = $"/api/v1/orders?page={page}&limit={limit}" } };
                if (page < pages)
                    links["next"] = new JsonObject { ["href"] = $"/api/v1/orders?page={page + 1}&limit={limit}" };
                return Results.Json(new JsonObject { ["_links"] = links, ["_embedded"] = new JsonObject { ["orders"] = items }, ["total"] = list.Count });
            }
            return Results.Json(new JsonObject
            {
                ["success"] = true,
                ["orders"] = items,
                ["pagination"] = new JsonObject
                {
                    ["page"] = page, ["per_page"] = limit, ["total_items"] = list.Count, ["total_pages"] = pages,
                    ["has_prev"] = page > 1, ["has_next"] = page < pages
                }
            });
        });

        app.MapPost("/api/v1/orders", async (HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            lock (store.Gate)
            {
                if (OrderKit.Str(body["order_number"]) is { } number && OrderKit.Find(store, number) != null)
                    return Error(409, $"Order '{number}' already exists", ("order_number", "already exists"));
                var errors = OrderKit.Create(store, body, out var order);
                if (errors.Length > 0)
                    return Error(400, "Invalid order", errors);
                return Results.Json(OrderKit.Envelope("Order created", order!.DeepClone()), statusCode: 201);
            }
        });

        app.MapPost("/api/v1/orders/bulk", async (HttpRequest request) =>
        {
            if ((await ReadObject(request))?["orders"] is not JsonArray orders)
                return Error(400, "Invalid bulk request", ("orders", "is required"));
            var results = new JsonArray();
            int created = 0, updated = 0, failed = 0;
            lock (store.Gate)
            {
                for (var i = 0; i < orders.Count; i++)
                {
                    var item = orders[i] as JsonObject ?? new JsonObject();
                    var existing = OrderKit.Find(store, OrderKit.Str(item["id"]) ?? OrderKit.Str(item["order_number"]) ?? "");
                    var isNew = existing == null;
                    var errors = isNew ? OrderKit.Create(store, item, out existing) : OrderKit.Update(store, existing!, item);
                    if (errors.Length > 0)
                    {
                        failed++;
                        results.Add(new JsonObject { ["index"] = i, ["success"] = false, ["errors"] = new JsonArray(errors.Select(e => (JsonNode)$"{e.Field} {e.Message}").ToArray()) });
                        continue;
                    }
                    if (isNew) created++; else updated++;
                    results.Add(new JsonObject { ["index"] = i, ["success"] = true, ["id"] = OrderKit.Str(existing!["id"]), ["action"] = isNew ? "created" : "updated" });
                }
            }
            return Results.Json(new JsonObject { ["success"] = failed == 0, ["created"] = created, ["updated"] = updated, ["failed"] = failed, ["results"] = results });
        });

        // The client sends no ids: the bulk delete purges the cancelled orders.
        app.MapDelete("/api/v1/orders/bulk", () =>
        {
            var ids = new JsonArray();
            lock (store.Gate)
                foreach (var order in store.Orders.Values.Where(o => OrderKit.Str(o["order_status"]) == "cancelled").ToList())
                {
                    OrderKit.Remove(store, OrderKit.Str(order["id"])!);
                    ids.Add(OrderKit.Str(order["id"]));
                }
            return Results.Json(new JsonObject { ["success"] = true, ["deleted"] = ids.Count, ["ids"] = ids });
        });

        app.MapMethods("/api/v1/orders/bulk/status", new[] { "PATCH" }, async (HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            if (body["order_ids"] is not JsonArray ids || ids.Count == 0)
                return Error(400, "Invalid bulk status request", ("order_ids", "is required"));
            var results = new JsonArray();
            var done = 0;
            lock (store.Gate)
            {
                var errors = OrderKit.StatusErrors(body);
                if (errors.Length > 0)
                    return Error(400, "Invalid status", errors);
                foreach (var id in ids.Select(i => OrderKit.Str(i) ?? ""))
                {
                    var order = OrderKit.Find(store, id);
                    if (order != null)
                    {
                        OrderKit.SetStatus(store, order, body);
                        done++;
                    }
                    results.Add(new JsonObject { ["id"] = id, ["success"] = order != null, ["error"] = order == null ? "not found" : null });
                }
            }
            return Results.Json(new JsonObject { ["success"] = done == ids.Count, ["updated"] = done, ["failed"] = ids.Count - done, ["results"] = results });
        });

        app.MapGet("/api/v1/orders/{id}", (string id, HttpRequest request) =>
        {
            if (OrderKit.Find(store, id) is not { } order)
                return Error(404, $"Order '{id}' not found");
            lock (store.Gate)
            {
                var view = OrderKit.View(store, order, request.Query["include"]);
                if (request.Query["format"] != "hal")
                    return Results.Json(new JsonObject { ["success"] = true, ["data"] = view });
                var self = $"/api/v1/orders/{OrderKit.Str(order["id"])}";
                view["_links"] = new JsonObject
                {
                    ["self"] = new JsonObject { ["href"] = self },
                    ["shipments"] = new JsonObject { ["href"] = self + "/shipments" }
                };
                return Results.Json(view);
            }
        });

        app.MapPut("/api/v1/orders/{id}", async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            lock (store.Gate)
            {
                if (OrderKit.Find(store, id) is not { } order)
                    return Error(404, $"Order '{id}' not found");
                var errors = OrderKit.Update(store, order, body);
                return errors.Length > 0 ? Error(400, "Invalid order", errors) : Results.Json(OrderKit.Envelope("Order updated", order.DeepClone()));
            }
        });

        app.MapDelete("/api/v1/orders/{id}", (string id) =>
        {
            lock (store.Gate)
            {
                if (OrderKit.Find(store, id) is not { } order)
                    return Error(404, $"Order '{id}' not found");
                OrderKit.Remove(store, OrderKit.Str(order["id"])!);
                return Results.Json(OrderKit.Envelope("Order deleted", new JsonObject { ["id"] = OrderKit.Str(order["id"]) }));
            }
        });

        app.MapMethods("/api/v1/orders/{id}/status", new[] { "PATCH" }, async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            lock (store.Gate)
            {
                if (OrderKit.Find(store, id) is not { } order)
                    return Error(404, $"Order '{id}' not found");
                var errors = OrderKit.StatusErrors(body);
                if (errors.Length > 0)
                    return Error(400, "Invalid status", errors);
                OrderKit.SetStatus(store, order, body);
                return Results.Json(OrderKit.Envelope("Order status updated", order.DeepClone()));
            }
        });

        app.MapMethods("/api/v1/orders/{id}/logistics", new[] { "PATCH" }, async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (body == null || body.Count == 0)
                return Error(400, "Invalid logistics", ("logistics", "at least one field is required"));
            lock (store.Gate)
            {
                if (OrderKit.Find(store, id) is not { } order)
                    return Error(404, $"Order '{id}' not found");
                var logistics = order["logistics"] as JsonObject ?? new JsonObject();
                foreach (var (key, value) in body)
                    logistics[key] = value?.DeepClone();
                order["logistics"] = logistics;
                OrderKit.Touch(store, order);
                return Results.Json(OrderKit.Envelope("Order logistics updated", order.DeepClone()));
            }
        });

        MapOrderFeed(app, store);
        MapOrderReports(app, store);
        MapShipments(app, store);
        MapPayments(app, store);
        MapWebhooks(app, store);
    }

    private static void MapOrderFeed(WebApplication app, Store store)
    {
        app.MapGet("/api/v1/orders/changes", async (HttpContext context) =>
        {
            var q = context.Request.Query;
            string? cursor = q["cursor"];
            long after = 0;
            if (cursor != null && !OrderKit.TryDecodeCursor(cursor, out after))
                return Error(400, "Invalid cursor", ("cursor", "is not a cursor of this feed"));
            var limit = int.TryParse(q["limit"], out var l) ? l : 50;
            if (limit is < 1 or > 200)
                return Error(400, "Invalid limit", ("limit", "must be between 1 and 200"));
            var since = cursor == null ? OrderKit.Date(q["since"], false) ?? DateTimeOffset.UtcNow.AddMinutes(-15) : (DateTimeOffset?)null;
            var deadline = DateTime.UtcNow.AddSeconds(Math.Clamp(int.TryParse(q["wait"], out var w) ? w : 0, 0, 30));
            while (true)
            {
                List<(JsonObject Order, long Seq)> changed;
                long head;
                lock (store.Gate)
                {
                    head = store.OrderSeq;
                    changed = store.Orders.Values
                        .Select(o => (Order: o, Seq: store.OrderChanges.GetValueOrDefault(OrderKit.Str(o["id"])!)))
                        .Where(c => since == null ? c.Seq > after : OrderKit.Date(OrderKit.Str(c.Order["updated"]), false) >= since)
                        .OrderBy(c => c.Seq).ToList();
                }
                if (changed.Count == 0 && DateTime.UtcNow < deadline)
                {
                    await Task.Delay(100, context.RequestAborted);
                    continue;
                }
                if (changed.Count == 0 && cursor != null && context.Request.Headers.IfNoneMatch.ToString().Contains($"\"{cursor}\""))
                    return Results.StatusCode(304);
                var page = changed.Take(limit).ToList();
                lock (store.Gate)
                    return Results.Json(new JsonObject
                    {
                        ["orders"] = new JsonArray(page.Select(c => (JsonNode)OrderKit.View(store, c.Order, q["include"])).ToArray()),
                        ["cursor"] = page.Count > 0 ? OrderKit.EncodeCursor(page[^1].Seq) : cursor ?? OrderKit.EncodeCursor(head),
                        ["has_more"] = changed.Count > limit,
                        ["limit"] = limit
                    });
            }
        });
    }

    private static void MapOrderReports(WebApplication app, Store store)
    {
        app.MapGet("/api/v1/orders-dashboard", () =>
        {
            var orders = OrderKit.Snapshot(store);
            return Results.Json(new JsonObject
            {
                ["success"] = true,
                ["data"] = new JsonObject
                {
                    ["total_orders"] = orders.Count,
                    ["by_currency"] = OrderKit.Totals(orders, "currency"),
                    ["by_status"] = OrderKit.Totals(orders, "order_status")
                },
                ["generated_at"] = Now()
            });
        });

        app.MapGet("/api/v1/orders-dashboard/export", () => OrderKit.Csv("currency,order_status,count,total_amount",
            OrderKit.Snapshot(store).GroupBy(o => (OrderKit.Str(o["currency"]), OrderKit.Str(o["order_status"]))).OrderBy(g => g.Key)
                .Select(g => new object?[] { g.Key.Item1, g.Key.Item2, g.Count(), OrderKit.Sum(g) })));

        app.MapGet("/api/v1/orders/analytics/summary", (HttpRequest request) =>
        {
            var q = request.Query;
            string? groupBy = q["group_by"];
            string[] dimensions = { "order_status", "payment_status", "fulfillment_status", "source", "currency" };
            var field = groupBy == "status" ? "order_status" : groupBy;
            if (field != null && !dimensions.Contains(field))
                return Error(400, "Invalid group_by", ("group_by", "must be one of status, " + string.Join(", ", dimensions.Skip(1))));
            var from = OrderKit.Date(q["from"], false);
            var to = OrderKit.Date(q["to"], true);
            var orders = OrderKit.Snapshot(store).Where(o => OrderKit.Date(OrderKit.Str(o["created"]), false) is { } c && (from == null || c >= from) && (to == null || c <= to)).ToList();
            var total = OrderKit.Sum(orders);
            var data = new JsonObject
            {
                ["from"] = q["from"].ToString(), ["to"] = q["to"].ToString(),
                ["metrics"] = new JsonObject
                {
                    ["order_count"] = orders.Count,
                    ["total_amount"] = total,
                    ["average_order_value"] = orders.Count == 0 ? 0 : Math.Round(total / orders.Count, 3),
                    ["items_sold"] = orders.Sum(o => (o["products"] as JsonArray)?.Sum(i => OrderKit.Num(i?["quantity"])) ?? 0)
                },
                ["timeseries"] = new JsonArray(orders.GroupBy(o => OrderKit.Str(o["created"])![..10]).OrderBy(g => g.Key)
                    .Select(g => (JsonNode)new JsonObject { ["date"] = g.Key, ["order_count"] = g.Count(), ["total_amount"] = OrderKit.Sum(g) }).ToArray())
            };
            if (field != null)
                data["breakdown"] = OrderKit.Totals(orders, field);
            return Results.Json(new JsonObject { ["success"] = true, ["data"] = data });
        });

        app.MapGet("/api/v1/orders/export", (HttpRequest request) =>
        {
            var days = int.TryParse(request.Query["days"], out var d) ? d : 30;
            if (days is not (7 or 30 or 60 or 90))
                return Error(400, "Invalid days", ("days", "must be 7, 30, 60 or 90"));
            var floor = DateTimeOffset.UtcNow.AddDays(-days);
            return OrderKit.Csv("id,order_number,created,order_status,payment_status,fulfillment_status,currency,total_amount,customer_email",
                OrderKit.Snapshot(store).Where(o => OrderKit.Date(OrderKit.Str(o["created"]), false) >= floor).OrderBy(o => OrderKit.Str(o["created"]))
                    .Select(o => new object?[] { o["id"], o["order_number"], o["created"], o["order_status"], o["payment_status"], o["fulfillment_status"], o["currency"], o["total_amount"], o["customer_email"] }));
        });

        app.MapGet("/api/v1/orders/export/detailed", () => OrderKit.Csv("order_id,order_number,product_id,sku_id,name,quantity,price,line_total",
            OrderKit.Snapshot(store).OrderBy(o => OrderKit.Str(o["created"])).SelectMany(o => ((o["products"] as JsonArray) ?? new JsonArray()).Select(i =>
                new object?[] { o["id"], o["order_number"], i?["product_id"], i?["sku_id"], i?["name"], i?["quantity"], i?["price"], i?["line_total"] }))));

        app.MapGet("/api/v1/orders/export/summary", () => OrderKit.Csv("currency,order_count,total_amount,average_order_value",
            OrderKit.Snapshot(store).GroupBy(o => OrderKit.Str(o["currency"])).OrderBy(g => g.Key)
                .Select(g => new object?[] { g.Key, g.Count(), OrderKit.Sum(g), Math.Round(OrderKit.Sum(g) / g.Count(), 3) })));
    }
}

/// <summary>Order helpers of the stand-in.</summary>
internal static class OrderKit
{
    // The values of Models/OrderStatus, PaymentStatus and FulfillmentStatus as the client sends them.
    public static readonly string[] OrderStatuses = { "pending", "confirmed", "processing", "completed", "cancelled" };
    public static readonly string[] PaymentStatuses = { "pending", "processing", "completed", "failed", "refunded" };
    public static readonly string[] FulfillmentStatuses = { "pending", "processing", "shipped", "delivered", "cancelled" };
    public static readonly string[] Currencies = { "KWD", "USD", "AED", "SAR", "BHD", "EGP", "GBP" };

    public static string? Str(JsonNode? node) => node is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    public static bool TryNum(JsonNode? node, out double value)
    {
        value = 0;
        return node is JsonValue v && (v.TryGetValue(out value) ||
            double.TryParse(v.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value));
    }

    public static double Num(JsonNode? node) => TryNum(node, out var d) ? d : 0;

    public static DateTimeOffset? Date(string? text, bool endOfDay)
    {
        if (!DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date))
            return null;
        return endOfDay && text!.Length == 10 ? date.AddDays(1).AddTicks(-1) : date;
    }

    public static bool Is(JsonObject order, string field, string? wanted) => wanted == null || Str(order[field]) == wanted;

    public static bool Contains(JsonObject order, string text, params string[] fields) =>
        fields.Any(f => Str(order[f])?.Contains(text, StringComparison.OrdinalIgnoreCase) == true);

    /// <summary>Sorts by comma-separated fields, a leading '-' for descending; camelCase names are read as snake_case.</summary>
    public static Comparison<JsonObject> Comparer(string sort)
    {
        var keys = sort.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(token =>
        {
            var name = string.Concat(token.TrimStart('-').Select(c => char.IsUpper(c) ? "_" + char.ToLowerInvariant(c) : c.ToString()));
            name = name switch { "status" => "order_status", "created_date" => "created", "updated_date" => "updated", _ => name };
            return (Field: name, Descending: token.StartsWith('-'));
        }).ToList();
        return (a, b) =>
        {
            foreach (var (field, descending) in keys)
            {
                var result = TryNum(a[field], out var dx) && TryNum(b[field], out var dy)
                    ? dx.CompareTo(dy)
                    : string.CompareOrdinal(Str(a[field]), Str(b[field]));
                if (result != 0)
                    return descending ? -result : result;
            }
            return 0;
        };
    }

    /// <summary>By id, or by order number.</summary>
    public static JsonObject? Find(Store store, string key) =>
        store.Orders.TryGetValue(key, out var order) ? order : store.Orders.Values.FirstOrDefault(o => Str(o["order_number"]) == key);

    public static void Touch(Store store, JsonObject order)
    {
        order["updated"] = StandIn.Now();
        store.OrderChanges[Str(order["id"])!] = Interlocked.Increment(ref store.OrderSeq);
    }

    public static void Remove(Store store, string id)
    {
        store.Orders.TryRemove(id, out _);
        store.OrderChanges.TryRemove(id, out _);
        foreach (var shipment in store.Shipments.Values.Where(s => Str(s["order_id"]) == id).ToList())
            store.Shipments.TryRemove(Str(shipment["shipment_id"])!, out _);
    }

    /// <summary>Makes and stores an order from the body; the field errors when it can't.</summary>
    public static (string Field, string Message)[] Create(Store store, JsonObject body, out JsonObject? order)
    {
        order = null;
        var now = StandIn.Now();
        var made = new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString("N"),
            ["order_number"] = Str(body["order_number"]) ?? $"ORD-{Interlocked.Read(ref store.OrderSeq) + 1:D6}-{Random.Shared.Next(1000):D3}",
            ["order_status"] = "pending", ["payment_status"] = "pending", ["fulfillment_status"] = "pending",
            ["currency"] = "KWD", ["source"] = "API",
            ["history"] = new JsonArray(), ["created"] = now, ["updated"] = now
        };
        var errors = Update(store, made, body, creating: true);
        if (errors.Length > 0)
            return errors;
        store.Orders[Str(made["id"])!] = order = made;
        return errors;
    }

    /// <summary>Copies the body's fields in (statuses go through the status routes) and recomputes the totals.</summary>
    public static (string Field, string Message)[] Update(Store store, JsonObject order, JsonObject body, bool creating = false)
    {
        var errors = new List<(string, string)>();
        if (creating && body["products"] is null)
            errors.Add(("products", "is required"));
        if (body["products"] is { } products)
        {
            if (products is not JsonArray { Count: > 0 } items)
                errors.Add(("products", "must hold at least one item"));
            else
                for (var i = 0; i < items.Count; i++)
                {
                    if (Str(items[i]?["product_id"]) is null)
                        errors.Add(($"products[{i}].product_id", "is required"));
                    if (Num(items[i]?["quantity"]) < 1)
                        errors.Add(($"products[{i}].quantity", "must be at least 1"));
                    if (items[i]?["price"] is null || Num(items[i]?["price"]) < 0)
                        errors.Add(($"products[{i}].price", "is required and must be non-negative"));
                }
        }
        if (Str(body["currency"]) is { } currency && !Currencies.Contains(currency))
            errors.Add(("currency", $"Invalid currency: {currency}"));
        if (errors.Count > 0)
            return errors.ToArray();
        string[] fixedFields = { "id", "created", "updated", "order_status", "payment_status", "fulfillment_status", "history", "subtotal", "total_amount" };
        foreach (var (key, value) in body)
            if (!fixedFields.Contains(key) && !(key == "order_number" && !creating))
                order[key] = value?.DeepClone();
        var lines = (JsonArray)order["products"]!;
        foreach (var line in lines)
            line!["line_total"] = Math.Round(Num(line["price"]) * Num(line["quantity"]), 3);
        var subtotal = Math.Round(lines.Sum(line => Num(line!["line_total"])), 3);
        order["subtotal"] = subtotal;
        order["total_amount"] = Math.Round(subtotal - Num(order["discounts_amount"]) + Num(order["shipping_amount"]), 3);
        Touch(store, order);
        return errors.ToArray();
    }

    /// <summary>The rules of Models/OrderStatusUpdate: at least one known status.</summary>
    public static (string Field, string Message)[] StatusErrors(JsonObject body)
    {
        var errors = new List<(string, string)>();
        var sets = new[] { ("order_status", OrderStatuses), ("payment_status", PaymentStatuses), ("fulfillment_status", FulfillmentStatuses) };
        if (sets.All(s => Str(body[s.Item1]) is null))
            errors.Add(("order_status", "at least one status is required"));
        foreach (var (field, allowed) in sets)
            if (Str(body[field]) is { } value && !allowed.Contains(value.ToLowerInvariant()))
                errors.Add((field, $"must be one of {string.Join(", ", allowed)}"));
        return errors.ToArray();
    }

    public static void SetStatus(Store store, JsonObject order, JsonObject body)
    {
        var entry = new JsonObject { ["at"] = StandIn.Now(), ["notes"] = Str(body["notes"]) };
        foreach (var field in new[] { "order_status", "payment_status", "fulfillment_status" })
            if (Str(body[field]) is { } value)
            {
                order[field] = value.ToLowerInvariant();
                entry[field] = value.ToLowerInvariant();
            }
        ((JsonArray)order["history"]!).Add(entry);
        Touch(store, order);
    }

    /// <summary>An order as lists, reads and the feed show it: line items, history and payments only when included.</summary>
    public static JsonObject View(Store store, JsonObject order, string? include)
    {
        var parts = (include ?? "").Split(',', StringSplitOptions.TrimEntries);
        var all = parts.Contains("all");
        var view = (JsonObject)order.DeepClone();
        if (!all && !parts.Intersect(new[] { "items", "lineItems", "line_items" }).Any())
            view.Remove("products");
        if (!all && !parts.Contains("history"))
            view.Remove("history");
        if (all || parts.Contains("payments"))
            view["payments"] = new JsonArray(store.Payments.Values.Where(p => Str(p["order_id"]) == Str(order["id"])).Select(p => p.DeepClone()).ToArray());
        return view;
    }

    public static JsonObject Envelope(string message, JsonNode data) =>
        new() { ["success"] = true, ["message"] = message, ["data"] = data, ["timestamp"] = StandIn.Now() };

    public static List<JsonObject> Snapshot(Store store)
    {
        lock (store.Gate)
            return store.Orders.Values.Select(o => (JsonObject)o.DeepClone()).ToList();
    }

    public static double Sum(IEnumerable<JsonObject> orders) => Math.Round(orders.Sum(o => Num(o["total_amount"])), 3);

    public static JsonObject Totals(IEnumerable<JsonObject> orders, string field)
    {
        var result = new JsonObject();
        foreach (var group in orders.GroupBy(o => Str(o[field]) ?? "").OrderBy(g => g.Key))
            result[group.Key] = new JsonObject { ["count"] = group.Count(), ["total_amount"] = Sum(group) };
        return result;
    }

    /// <summary>A CSV answer (text/csv), one row per record.</summary>
    public static IResult Csv(string header, IEnumerable<object?[]> rows)
    {
        var text = new StringBuilder(header).Append('\n');
        foreach (var row in rows)
            text.Append(string.Join(",", row.Select(cell =>
            {
                var value = cell is JsonValue node ? (TryNum(node, out var d) ? d.ToString(CultureInfo.InvariantCulture) : Str(node) ?? node.ToJsonString()) : Convert.ToString(cell, CultureInfo.InvariantCulture) ?? "";
                return value.IndexOfAny(new[] { ',', '"', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
            }))).Append('\n');
        return Results.Text(text.ToString(), "text/csv");
    }

    public static string EncodeCursor(long seq) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes("seq:" + seq)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public static bool TryDecodeCursor(string cursor, out long seq)
    {
        seq = 0;
        try
        {
            var text = cursor.Replace('-', '+').Replace('_', '/');
            text = Encoding.UTF8.GetString(Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '=')));
            return text.StartsWith("seq:") && long.TryParse(text[4..], out seq);
        }
        catch (FormatException)
        {
            return false;
        }
    }
}
