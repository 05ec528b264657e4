// Part of the stand-in Calrezo API (see Program.cs): offers, kept in store.Offers by id.
using System.Text.Json.Nodes;

namespace CalrezoServer;

public static partial class StandIn
{
    private const int OfferBulkLimit = 50;

    static partial void MapOffers(WebApplication app, Store store)
    {
        app.MapPost("/api/v1/offers", async (HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            lock (store.Gate)
            {
                var (id, error) = SaveOffer(store, null, body);
                if (error != null)
                    return error;
                return Results.Json(OfferAnswer(id!, "Offer created"), statusCode: 201);
            }
        });

        app.MapPost("/api/v1/offers/bulk", async (HttpRequest request) =>
        {
            var items = (await ReadObject(request))?["offers"] as JsonArray;
            if (items == null || items.Count == 0)
                return Error(400, "Validation failed", ("offers", "is required"));
            if (items.Count > OfferBulkLimit)
                return Error(400, "Validation failed", ("offers", $"at most {OfferBulkLimit} items"));
            var ids = new JsonArray();
            var errors = new JsonArray();
            lock (store.Gate)
            {
                for (var index = 0; index < items.Count; index++)
                {
                    var item = items[index] as JsonObject ?? new JsonObject();
                    // An item is matched by its id, else by its remote_offer_id; unmatched ones are created.
                    var remote = FieldText(item, "remote_offer_id");
                    var id = FieldText(item, "id") ?? store.Offers.Values.Where(o => remote != null && FieldText(o, "remote_offer_id") == remote).Select(o => FieldText(o, "id")).FirstOrDefault();
                    var (saved, error) = SaveOffer(store, id, item);
                    if (error == null)
                        ids.Add(saved);
                    else
                        errors.Add(new JsonObject { ["index"] = index, ["offer_id"] = id, ["error"] = ErrorText(error) });
                }
            }
            return Results.Json(new JsonObject
            {
                ["success"] = errors.Count == 0,
                ["message"] = $"{ids.Count} offers processed, {errors.Count} failed",
                ["data"] = new JsonObject { ["processed"] = ids.Count, ["failed"] = errors.Count, ["offer_ids"] = ids, ["errors"] = errors },
                ["timestamp"] = Now()
            });
        });

        app.MapGet("/api/v1/offers/{id}", (string id) =>
            store.Offers.TryGetValue(id, out var offer) ? Results.Json(offer.DeepClone()) : OfferNotFound(id));

        app.MapPut("/api/v1/offers/{id}", async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            lock (store.Gate)
            {
                var (_, error) = SaveOffer(store, id, body);
                return error ?? Results.Json(OfferAnswer(id, "Offer updated"));
            }
        });

        // A copy under a new id, as a draft; the body's fields override the copied ones.
        app.MapPost("/api/v1/offers/{id}/clone", async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            lock (store.Gate)
            {
                if (!store.Offers.TryGetValue(id, out var offer))
                    return OfferNotFound(id);
                var copy = (JsonObject)offer.DeepClone();
                copy.Remove("remote_offer_id");
                copy["status"] = "draft";
                foreach (var (field, value) in body)
                    copy[field] = value?.DeepClone();
                var (cloneId, error) = SaveOffer(store, null, copy);
                return error ?? Results.Json(OfferAnswer(cloneId!, "Offer cloned"), statusCode: 201);
            }
        });

        app.MapPatch("/api/v1/offers/{id}/status", async (string id, HttpRequest request) =>
        {
            var body = await ReadObject(request) ?? new JsonObject();
            var status = FieldText(body, "status");
            var active = body["is_active"]?.GetValue<bool>();
            if (status == null && active == null)
                return Error(400, "Validation failed", ("status", "status or is_active is required"));
            lock (store.Gate)
            {
                if (!store.Offers.TryGetValue(id, out var offer))
                    return OfferNotFound(id);
                if (status != null)
                    offer["status"] = status;
                offer["is_active"] = active ?? (status == "active");
                offer["synced"] = false;
                offer["updated"] = Now();
                return Results.Json(OfferAnswer(id, "Offer status updated"));
            }
        });

        app.MapDelete("/api/v1/offers/{id}", (string id) =>
            store.Offers.TryRemove(id, out _) ? Results.NoContent() : OfferNotFound(id));

        app.MapGet("/api/v1/offers", (HttpRequest request) =>
        {
            var query = request.Query;
            var page = int.TryParse(query["page"], out var p) ? p : 1;
            var limit = int.TryParse(query["limit"], out var l) ? l : 50;
            if (page < 1 || limit < 1)
                return Error(400, "Validation failed", (page < 1 ? "page" : "limit", "must be at least 1"));
            DateTimeOffset? from = null, to = null;
            if (query["from"].Count > 0)
            {
                if (!DateTimeOffset.TryParse(query["from"], out var f))
                    return Error(400, "Validation failed", ("from", "must be a date"));
                from = f;
            }
            if (query["to"].Count > 0)
            {
                if (!DateTimeOffset.TryParse(query["to"], out var t))
                    return Error(400, "Validation failed", ("to", "must be a date"));
                to = t;
            }

            IEnumerable<JsonObject> offers = store.Offers.Values.Select(o => (JsonObject)o.DeepClone()).ToList();
            foreach (var field in new[] { "status", "offer_type", "target_scope", "organization_app_id", "target_iv_id", "target_barcode" })
            {
                var wanted = query[field].ToString();
                if (wanted.Length > 0)
                    offers = offers.Where(o => FieldText(o, field) == wanted);
            }
            foreach (var field in new[] { "is_active", "synced" })
            {
                if (bool.TryParse(query[field], out var wanted))
                    offers = offers.Where(o => (o[field]?.GetValue<bool>() ?? false) == wanted);
            }
            var search = query["search"].ToString();
            if (search.Length > 0)
                offers = offers.Where(o => (FieldText(o, "name") + " " + FieldText(o, "description")).Contains(search, StringComparison.OrdinalIgnoreCase));
            if (from != null)
                offers = offers.Where(o => !(DateTimeOffset.TryParse(FieldText(o, "end_at"), out var end) && end < from));
            if (to != null)
                offers = offers.Where(o => !(DateTimeOffset.TryParse(FieldText(o, "start_at"), out var start) && start > to));

            var sort = query["sort"].ToString();
            var descending = sort.StartsWith('-');
            var key = sort.TrimStart('-') is { Length: > 0 } s ? s : "created";
            var ordered = offers.OrderBy(o => o[key], Comparer<JsonNode?>.Create(CompareNodes)).ThenBy(o => FieldText(o, "id"), StringComparer.Ordinal).ToList();
            if (descending)
                ordered.Reverse();

            var total = ordered.Count;
            var pages = (total + limit - 1) / limit;
            return Results.Json(new JsonObject
            {
                ["offers"] = new JsonArray(ordered.Skip((page - 1) * limit).Take(limit).Select(o => (JsonNode)o).ToArray()),
                ["pagination"] = new JsonObject
                {
                    ["page"] = page,
                    ["per_page"] = limit,
                    ["total_items"] = total,
                    ["total_pages"] = pages,
                    ["has_prev"] = page > 1,
                    ["has_next"] = page < pages
                }
            });
        });
    }

    /// <summary>
    /// Creates (id null) or updates an offer from a request body; call under store.Gate. Gives the
    /// offer's id, or the error to answer with.
    /// </summary>
    private static (string? Id, IResult? Error) SaveOffer(Store store, string? id, JsonObject body)
    {
        JsonObject? offer = null;
        if (id != null && !store.Offers.TryGetValue(id, out offer))
            return (null, OfferNotFound(id));
        var missing = new[] { "name", "offer_type" }.Where(f => string.IsNullOrWhiteSpace(FieldText(body, f))).Select(f => (f, "is required")).ToArray();
        if (missing.Length > 0)
            return (null, Error(400, "Validation failed", missing));
        var remote = FieldText(body, "remote_offer_id");
        if (remote != null && store.Offers.Values.Any(o => o != offer && FieldText(o, "remote_offer_id") == remote))
            return (null, Error(409, $"An offer with remote_offer_id '{remote}' already exists", ("remote_offer_id", "already exists")));

        var now = Now();
        if (offer == null)
        {
            id = Guid.NewGuid().ToString("N");
            offer = new JsonObject { ["id"] = id, ["created"] = now, ["status"] = "draft" };
            store.Offers[id] = offer;
        }
        foreach (var (field, value) in body)
        {
            if (field is not ("id" or "created" or "updated" or "is_active" or "synced" or "synced_at") && value != null)
                offer[field] = value.DeepClone();
        }
        offer["is_active"] = FieldText(offer, "status") == "active";
        offer["synced"] = false;
        offer["updated"] = now;
        return (id, null);
    }

    private static JsonObject OfferAnswer(string id, string message) => new()
    {
        ["success"] = true,
        ["message"] = message,
        ["data"] = new JsonObject { ["id"] = id },
        ["timestamp"] = Now()
    };

    private static IResult OfferNotFound(string id) => Error(404, $"Offer '{id}' not found");

    /// <summary>The message of an error made by Error(), with its field errors.</summary>
    private static string ErrorText(IResult error)
    {
        var body = (JsonObject)((IValueHttpResult)error).Value!;
        var details = (body["details"] as JsonArray)?.Select(d => $"{d!["field"]} {d["message"]}") ?? [];
        return string.Join(": ", new[] { body["error"]!.GetValue<string>() }.Concat(details));
    }

    /// <summary>A string field of a stored record, or null.</summary>
    public static string? FieldText(JsonObject record, string field) =>
        record[field] is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;

    /// <summary>Orders JSON values: missing first, numbers by value, the rest by their text.</summary>
    private static int CompareNodes(JsonNode? a, JsonNode? b)
    {
        if (a == null || b == null)
            return (a == null ? 0 : 1) - (b == null ? 0 : 1);
        if (a is JsonValue x && b is JsonValue y && x.TryGetValue<double>(out var m) && y.TryGetValue<double>(out var n))
            return m.CompareTo(n);
        return string.CompareOrdinal(a.ToJsonString(), b.ToJsonString());
    }
}
