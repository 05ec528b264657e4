// Part of the stand-in Calrezo API (see Program.cs): the branch routes (multipart or JSON create and update).
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;

namespace CalrezoServer;

public sealed partial class Store
{
    /// <summary>Images the branch routes received, by the path a branch points at: name and size.</summary>
    public readonly ConcurrentDictionary<string, JsonObject> BranchImages = new();
}

public static partial class StandIn
{
    static partial void MapBranches(WebApplication app, Store store)
    {
        app.MapPost("/api/v1/branches", async (HttpRequest request) =>
        {
            var (form, refused) = await ReadBranchForm(request);
            if (refused != null)
                return refused;
            var ivId = form["iv_id"].ToString();
            if (store.Branches.ContainsKey(ivId))
                return Error(409, $"Branch '{ivId}' already exists");
            var branch = new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["iv_id"] = ivId, ["status"] = "New", ["photos"] = new JsonArray() };
            var invalid = ApplyBranchForm(branch, form, store);
            if (invalid != null)
                return invalid;
            branch["created"] = Now();
            branch["updated"] = Now();
            if (!store.Branches.TryAdd(ivId, branch))
                return Error(409, $"Branch '{ivId}' already exists");
            return Results.Json(new JsonObject
            {
                ["success"] = true,
                ["message"] = "Branch created",
                ["timestamp"] = Now(),
                ["data"] = new JsonObject { ["id"] = branch["id"]!.GetValue<string>(), ["iv_id"] = ivId }
            }, statusCode: 201);
        });

        app.MapGet("/api/v1/branches/{ivId}", (string ivId) =>
        {
            if (!store.Branches.TryGetValue(ivId, out var branch))
                return Error(404, $"Branch '{ivId}' not found");
            lock (store.Gate)
                return Results.Json(branch.DeepClone());
        });

        app.MapPut("/api/v1/branches/{ivId}", async (string ivId, HttpRequest request) =>
        {
            if (!store.Branches.TryGetValue(ivId, out var branch))
                return Error(404, $"Branch '{ivId}' not found");
            var (form, refused) = await ReadBranchForm(request);
            if (refused != null)
                return refused;
            lock (store.Gate)
            {
                var changed = branch.DeepClone().AsObject();
                var invalid = ApplyBranchForm(changed, form, store);
                if (invalid != null)
                    return invalid;
                changed["updated"] = Now();
                store.Branches[ivId] = changed;
            }
            return Results.Json(new JsonObject
            {
                ["success"] = true,
                ["message"] = "Branch updated",
                ["timestamp"] = Now(),
                ["data"] = new JsonObject { ["iv_id"] = ivId }
            });
        });

        app.MapDelete("/api/v1/branches/{ivId}", (string ivId) =>
            store.Branches.TryRemove(ivId, out _) ? Results.NoContent() : Error(404, $"Branch '{ivId}' not found"));

        app.MapGet("/api/v1/branches", (HttpRequest request) =>
        {
            var q = request.Query;
            var page = int.TryParse(q["page"], out var p) ? p : 1;
            var limit = int.TryParse(q["limit"], out var l) ? l : 20;
            if (page < 1 || limit < 1 || limit > 100)
                return Error(400, "Invalid paging", ("page", "must be at least 1"), ("limit", "must be between 1 and 100"));
            var search = q["search"].ToString();
            double? Number(string name) =>
                double.TryParse(q[name], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;
            var (nearLat, nearLon, radius) = (Number("near_lat"), Number("near_lon"), Number("radius_km") ?? 10);
            List<(JsonObject Branch, double Km)> found;
            lock (store.Gate)
                found = store.Branches.Values
                    .Where(b => !bool.TryParse(q["active"], out var active) || b["active"]!.GetValue<bool>() == active)
                    .Where(b => string.IsNullOrEmpty(q["status"]) || b["status"]!.GetValue<string>() == q["status"])
                    .Where(b => search.Length == 0 || new[] { "iv_id", "name_en", "name_ar" }.Any(f =>
                        b[f]!.GetValue<string>().Contains(search, StringComparison.OrdinalIgnoreCase)))
                    .Select(b => (Branch: (JsonObject)b.DeepClone(), Km: nearLat is { } lat && nearLon is { } lon
                        ? GreatCircleKm(lat, lon, b["location"]!["lat"]!.GetValue<double>(), b["location"]!["lon"]!.GetValue<double>())
                        : 0))
                    .Where(x => nearLat == null || nearLon == null || x.Km <= radius)
                    .ToList();
            var sort = q["sort"].ToString();
            var field = sort.TrimStart('-') is { Length: > 0 } f ? f : "created";
            var ordered = nearLat != null && nearLon != null
                ? found.OrderBy(x => x.Km)
                : sort.StartsWith('-')
                    ? found.OrderByDescending(x => x.Branch[field]?.ToString(), StringComparer.Ordinal)
                    : found.OrderBy(x => x.Branch[field]?.ToString(), StringComparer.Ordinal);
            var totalPages = (found.Count + limit - 1) / limit;
            return Results.Json(new JsonObject
            {
                ["branches"] = new JsonArray(ordered.Skip((page - 1) * limit).Take(limit).Select(x => (JsonNode)x.Branch).ToArray()),
                ["pagination"] = new JsonObject
                {
                    ["page"] = page,
                    ["per_page"] = limit,
                    ["total_items"] = found.Count,
                    ["total_pages"] = totalPages,
                    ["has_prev"] = page > 1,
                    ["has_next"] = page < totalPages
                },
                ["meta"] = new JsonObject { ["sort"] = nearLat != null && nearLon != null ? "distance" : sort }
            });
        });
    }

    /// <summary>Reads the multipart form or a JSON body; a 400 when it lacks a field every write sends.</summary>
    private static async Task<(IFormCollection Form, IResult? Refused)> ReadBranchForm(HttpRequest request)
    {
        var form = request.HasFormContentType ? await request.ReadFormAsync() : await JsonAsForm(request);
        var missing = new[] { "iv_id", "name_en", "name_ar", "location" }
            .Where(f => string.IsNullOrWhiteSpace(form[f])).Select(f => (f, "is required")).ToArray();
        return (form, missing.Length > 0 ? Error(400, "Branch validation failed", missing) : null);
    }

    /// <summary>
    /// Copies the form's fields onto the branch and stores the files it carries; photos sent
    /// replace the branch's photos. Answers 400 for a location or working_hours that is not JSON.
    /// </summary>
    private static IResult? ApplyBranchForm(JsonObject branch, IFormCollection form, Store store)
    {
        foreach (var field in new[] { "name_en", "name_ar", "email", "status", "google_maps_id", "apple_maps_id" })
            if (form.ContainsKey(field))
                branch[field] = form[field].ToString();
        if (form.ContainsKey("active"))
            branch["active"] = bool.TryParse(form["active"], out var active) && active;
        else
            branch["active"] ??= true;
        foreach (var field in new[] { "location", "working_hours" })
        {
            if (!form.ContainsKey(field))
                continue;
            try
            {
                branch[field] = JsonNode.Parse(form[field].ToString());
            }
            catch (System.Text.Json.JsonException)
            {
                return Error(400, "Branch validation failed", (field, "must be JSON"));
            }
        }
        if (branch["location"] is not JsonObject { } location || location["lat"] == null || location["lon"] == null)
            return Error(400, "Branch validation failed", ("location", "needs lat and lon"));

        string Keep(IFormFile file)
        {
            var path = $"/media/branches/{Guid.NewGuid():N}/{file.FileName}?size={file.Length}";
            store.BranchImages[path] = new JsonObject { ["name"] = file.FileName, ["size"] = file.Length };
            return path;
        }
        foreach (var field in new[] { "hero_image", "banner_image" })
            if (form.Files.GetFile(field) is { } file)
                branch[field] = Keep(file);
        var photos = form.Files.GetFiles("photos");
        if (photos.Count > 0)
            branch["photos"] = new JsonArray(photos.Select(f => (JsonNode)Keep(f)).ToArray());
        return null;
    }

    /// <summary>Haversine distance in km on a sphere of the earth's mean radius.</summary>
    private static double GreatCircleKm(double lat1, double lon1, double lat2, double lon2)
    {
        static double Rad(double degrees) => degrees * Math.PI / 180;
        var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) +
                Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
        return 2 * 6371.0 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }
}
