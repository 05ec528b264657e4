// Part of the stand-in Calrezo API (see Program.cs): customers, their addresses and customer groups.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using static CalrezoServer.StandIn;

namespace CalrezoServer;

public sealed partial class Store
{
    /// <summary>Customer addresses by id (a GUID); customer_id links each to its customer.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> Addresses = new();
    /// <summary>Customer groups by id (a GUID).</summary>
    public readonly ConcurrentDictionary<string, JsonObject> CustomerGroups = new();
}

public static partial class StandIn
{
    static partial void MapCustomers(WebApplication app, Store store) => CustomerRoutes.Map(app, store);
}

file static class CustomerRoutes
{
    private static readonly string[] CustomerFields =
        { "first_name", "last_name", "email", "phone", "birthdate", "gender", "type", "status", "group_ids" };
    private static readonly string[] AddressFields =
        { "label", "address_line1", "address_line2", "city", "state", "country", "is_default" };

    public static void Map(WebApplication app, Store store)
    {
        const string customers = "/api/v1/customers";

        app.MapPost(customers, async (HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (Missing(body, "first_name", "last_name", "email") is { } missing)
                return missing;
            lock (store.Gate)
            {
                var email = Text(body!, "email")!;
                if (store.Customers.Values.Any(c => SameText(Text(c, "email"), email)))
                    return Error(409, $"A customer with email '{email}' already exists", ("email", "already exists"));
                var customer = new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["created"] = Now() };
                Copy(body!, customer, CustomerFields);
                customer["updated"] = customer["created"]!.DeepClone();
                store.Customers[customer["id"]!.ToString()] = customer;
                return Results.Json(customer.DeepClone(), statusCode: 201);
            }
        });

        app.MapGet(customers + "/{id}", (string id) =>
        {
            lock (store.Gate)
                return store.Customers.TryGetValue(id, out var customer)
                    ? Results.Json(customer.DeepClone())
                    : CustomerNotFound(id);
        });

        app.MapPut(customers + "/{id}", async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (Missing(body, "first_name", "last_name", "email") is { } missing)
                return missing;
            lock (store.Gate)
            {
                if (!store.Customers.TryGetValue(id, out var customer))
                    return CustomerNotFound(id);
                var email = Text(body!, "email");
                if (store.Customers.Values.Any(c => c != customer && SameText(Text(c, "email"), email)))
                    return Error(409, $"A customer with email '{email}' already exists", ("email", "already exists"));
                Copy(body!, customer, CustomerFields);
                customer["updated"] = Now();
                return Results.Json(customer.DeepClone());
            }
        });

        app.MapDelete(customers + "/{id}", (string id) =>
        {
            lock (store.Gate)
            {
                if (!store.Customers.TryRemove(id, out _))
                    return CustomerNotFound(id);
                foreach (var address in store.Addresses.Values.Where(a => Text(a, "customer_id") == id).ToList())
                    store.Addresses.TryRemove(address["id"]!.ToString(), out _);
                return Results.NoContent();
            }
        });

        app.MapGet(customers, (HttpRequest request) =>
        {
            var query = request.Query;
            var search = query["search"].ToString();
            var status = query["status"].ToString();
            var type = query["type"].ToString();
            return Page(store, query["page"], query["limit"], c =>
                (search.Length == 0 || Matches(c, search)) &&
                (status.Length == 0 || status.Split(',').Any(st => SameText(Text(c, "status"), st))) &&
                (type.Length == 0 || SameText(Text(c, "type"), type)));
        });

        app.MapPost(customers + "/search", async (HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            var query = Text(body, "query");
            var statuses = List(body, "status");
            var types = List(body, "type");
            var from = Date(body, "created_from");
            var to = Date(body, "created_to");
            return Page(store, Text(body, "page"), Text(body, "limit"), c =>
                (string.IsNullOrEmpty(query) || Matches(c, query)) &&
                new[] { "first_name", "last_name", "email", "phone" }.All(f =>
                    string.IsNullOrEmpty(Text(body, f)) || (Text(c, f) ?? "").Contains(Text(body, f)!, StringComparison.OrdinalIgnoreCase)) &&
                (statuses.Count == 0 || statuses.Contains(Text(c, "status") ?? "", StringComparer.OrdinalIgnoreCase)) &&
                (types.Count == 0 || types.Contains(Text(c, "type") ?? "", StringComparer.OrdinalIgnoreCase)) &&
                (from is null || Date(c, "created") >= from) &&
                (to is null || Date(c, "created") <= to));
        });

        app.MapGet(customers + "/lookup", (string? email, string? phone) =>
        {
            if (string.IsNullOrEmpty(email) && string.IsNullOrEmpty(phone))
                return Error(400, "Validation failed", ("email", "email or phone is required"));
            lock (store.Gate)
            {
                var customer = store.Customers.Values.FirstOrDefault(c => !string.IsNullOrEmpty(email)
                    ? SameText(Text(c, "email"), email)
                    : Text(c, "phone") == phone);
                return customer is null
                    ? Error(404, $"No customer with {(string.IsNullOrEmpty(email) ? "phone '" + phone : "email '" + email)}'")
                    : Results.Json(customer.DeepClone());
            }
        });

        MapAddresses(app, store, customers + "/{id}/addresses");
        MapGroups(app, store);
    }

    private static void MapAddresses(WebApplication app, Store store, string addresses)
    {
        app.MapGet(addresses, (string id) =>
        {
            lock (store.Gate)
            {
                if (!store.Customers.ContainsKey(id))
                    return CustomerNotFound(id);
                return Results.Json(new JsonArray(store.Addresses.Values.Where(a => Text(a, "customer_id") == id)
                    .OrderBy(a => Text(a, "created")).Select(a => (JsonNode)a.DeepClone()).ToArray()));
            }
        });

        app.MapPost(addresses, async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (Missing(body, "label", "address_line1", "city", "country") is { } missing)
                return missing;
            lock (store.Gate)
            {
                if (!store.Customers.ContainsKey(id))
                    return CustomerNotFound(id);
                var address = new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["customer_id"] = id, ["created"] = Now() };
                address["updated"] = address["created"]!.DeepClone();
                SaveAddress(store, body!, address);
                return Results.Json(address.DeepClone(), statusCode: 201);
            }
        });

        app.MapPut(addresses + "/{addressId}", async (string id, string addressId, HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (Missing(body, "label", "address_line1", "city", "country") is { } missing)
                return missing;
            lock (store.Gate)
            {
                if (!store.Addresses.TryGetValue(addressId, out var address) || Text(address, "customer_id") != id)
                    return Error(404, $"Address '{addressId}' not found for customer '{id}'");
                address["updated"] = Now();
                SaveAddress(store, body!, address);
                return Results.Json(address.DeepClone());
            }
        });

        app.MapDelete(addresses + "/{addressId}", (string id, string addressId) =>
        {
            lock (store.Gate)
            {
                if (!store.Addresses.TryGetValue(addressId, out var address) || Text(address, "customer_id") != id)
                    return Error(404, $"Address '{addressId}' not found for customer '{id}'");
                store.Addresses.TryRemove(addressId, out _);
                return Results.NoContent();
            }
        });
    }

    private static void MapGroups(WebApplication app, Store store)
    {
        const string groups = "/api/v1/customer-groups";

        app.MapGet(groups, (int? page, int? limit) =>
        {
            lock (store.Gate)
            {
                var all = store.CustomerGroups.Values.OrderBy(g => Text(g, "created")).ToList();
                var (p, l) = (Math.Max(1, page ?? 1), Math.Clamp(limit ?? 50, 1, 100));
                var data = all.Skip((p - 1) * l).Take(l).Select(g => (JsonNode)GroupView(store, g)).ToArray();
                return Results.Json(new JsonObject
                {
                    ["data"] = new JsonArray(data),
                    ["count"] = data.Length,
                    ["meta"] = new JsonObject { ["page"] = p, ["limit"] = l, ["total_count"] = all.Count, ["has_next"] = p * l < all.Count }
                });
            }
        });

        app.MapPost(groups, async (HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (Missing(body, "name") is { } missing)
                return missing;
            lock (store.Gate)
            {
                var name = Text(body!, "name");
                if (store.CustomerGroups.Values.Any(g => SameText(Text(g, "name"), name)))
                    return Error(409, $"A customer group named '{name}' already exists", ("name", "already exists"));
                var group = new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["name"] = name, ["description"] = Text(body!, "description") ?? "", ["created"] = Now() };
                group["updated"] = group["created"]!.DeepClone();
                store.CustomerGroups[group["id"]!.ToString()] = group;
                return Results.Json(GroupView(store, group), statusCode: 201);
            }
        });

        app.MapPut(groups + "/{id}", async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request);
            if (Missing(body, "name") is { } missing)
                return missing;
            lock (store.Gate)
            {
                if (!store.CustomerGroups.TryGetValue(id, out var group))
                    return Error(404, $"Customer group '{id}' not found");
                group["name"] = Text(body!, "name");
                if (body!["description"] is not null)
                    group["description"] = Text(body, "description");
                group["updated"] = Now();
                return Results.Json(GroupView(store, group));
            }
        });

        app.MapDelete(groups + "/{id}", (string id) =>
            store.CustomerGroups.TryRemove(id, out _) ? Results.NoContent() : Error(404, $"Customer group '{id}' not found"));
    }

    /// <summary>A group with customer_count counted from the customers that carry its id.</summary>
    private static JsonObject GroupView(Store store, JsonObject group)
    {
        var view = (JsonObject)group.DeepClone();
        var id = Text(group, "id");
        view["customer_count"] = store.Customers.Values.Count(c => List(c, "group_ids").Contains(id!));
        return view;
    }

    /// <summary>Stores the address fields; a default address takes the mark off the customer's others.</summary>
    private static void SaveAddress(Store store, JsonObject body, JsonObject address)
    {
        Copy(body, address, AddressFields);
        address["is_default"] = body["is_default"]?.GetValue<bool>() ?? false;
        store.Addresses[address["id"]!.ToString()] = address;
        if (address["is_default"]!.GetValue<bool>())
            foreach (var other in store.Addresses.Values.Where(a => a != address && Text(a, "customer_id") == Text(address, "customer_id")))
                other["is_default"] = false;
    }

    /// <summary>One page of the customers that pass the filter, oldest first.</summary>
    private static IResult Page(Store store, string? pageText, string? limitText, Func<JsonObject, bool> filter)
    {
        var page = int.TryParse(pageText, out var p) && p > 0 ? p : 1;
        var limit = int.TryParse(limitText, out var l) ? Math.Clamp(l, 1, 100) : 50;
        lock (store.Gate)
        {
            var all = store.Customers.Values.Where(filter).OrderBy(c => Text(c, "created")).ThenBy(c => Text(c, "id")).ToList();
            var data = all.Skip((page - 1) * limit).Take(limit).Select(c => (JsonNode)c.DeepClone()).ToArray();
            return Results.Json(new JsonObject
            {
                ["data"] = new JsonArray(data),
                ["page"] = page,
                ["limit"] = limit,
                ["count"] = data.Length,
                ["total_count"] = all.Count,
                ["has_next"] = page * limit < all.Count
            });
        }
    }

    private static bool Matches(JsonObject customer, string term) =>
        new[] { "first_name", "last_name", "email", "phone" }.Any(f =>
            (Text(customer, f) ?? "").Contains(term, StringComparison.OrdinalIgnoreCase)) ||
        $"{Text(customer, "first_name")} {Text(customer, "last_name")}".Contains(term, StringComparison.OrdinalIgnoreCase);

    private static IResult? Missing(JsonObject? body, params string[] fields)
    {
        var missing = fields.Where(f => string.IsNullOrWhiteSpace(body is null ? null : Text(body, f))).ToArray();
        return missing.Length == 0 ? null : Error(400, "Validation failed", missing.Select(f => (f, "is required")).ToArray());
    }

    private static void Copy(JsonObject from, JsonObject to, string[] fields)
    {
        foreach (var field in fields)
            if (from.ContainsKey(field))
                to[field] = from[field]?.DeepClone();
    }

    private static IResult CustomerNotFound(string id) => Error(404, $"Customer '{id}' not found");

    private static string? Text(JsonObject record, string field) => record[field]?.ToString();

    private static bool SameText(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private static List<string> List(JsonObject record, string field) =>
        record[field] is JsonArray list ? list.Select(v => v?.ToString() ?? "").ToList() : new List<string>();

    private static DateTimeOffset? Date(JsonObject record, string field) =>
        DateTimeOffset.TryParse(Text(record, field), out var date) ? date : null;
}
