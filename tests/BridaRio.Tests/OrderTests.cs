/*
 * Tests drive the public API service against the shared server fixture and read each answer as
 * JSON. They cover orders and their status, logistics, bulk upserts, the change feed, dashboards,
 * CSV exports and shipments. NewOrderAsync gives each order a random order number and email, so
 * tests on the shared server stay apart. ApiAsync opens a fresh client for each test, and
 * PaymentTests reuse both helpers. The totals in the asserts follow from that helper's fixed lines
 * and discount, and failures map to the not-found, validation and conflict exceptions. The last
 * test checks the OrderResponse model against DataAnnotations without a server.
 */
using BridaRio.Exceptions;
using BridaRio.Services;
using Newtonsoft.Json.Linq;
using System.ComponentModel.DataAnnotations;
using BridaRio.Models;
using BridaRio.Serialization;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class OrderTests(StandInFixture server)
{
    /// <summary>An order of 2 x 1.25 + 1 x 3 less a 0.5 discount (total 5).</summary>
    internal static async Task<JObject> NewOrderAsync(IPublicApiService api, string currency = "KWD", string? email = null, double price = 1.25)
    {
        // Only the tea price varies, so callers can steer the total: with price p it is 2p + 3 -
        // 0.5, which gives 4.5, 6.5 and 22.5 for p of 1, 2 and 10.
        var created = await api.PostV1OrdersAsync(new
        {
            order_number = "T-" + Guid.NewGuid().ToString("N"),
            customer_email = email ?? $"{Guid.NewGuid():N}@shop.test",
            currency,
            discounts_amount = 0.5,
            products = new object[]
            {
                new { product_id = "tea", sku_id = "tea-1", name = "Tea", price, quantity = 2 },
                new { product_id = "cup", sku_id = "cup-1", name = "Cup", price = 3.0, quantity = 1 }
            }
        });
        return (JObject)created["data"]!;
    }

    /// <summary>
    /// Each call opens a new client from the fixture and hands back only its PublicApi service.
    /// </summary>
    internal static async Task<IPublicApiService> ApiAsync(StandInFixture server) => (await server.ClientAsync()).GetUnderlyingClient().PublicApi;

    [Fact]
    public async Task Order_is_created_with_computed_totals_read_updated_and_deleted()
    {
        var api = await ApiAsync(server);
        var order = await NewOrderAsync(api);
        var id = (string)order["id"]!;
        Assert.Equal(5.0, (double)order["total_amount"]!);
        Assert.Equal("pending", (string)order["order_status"]!);

        // The lookup uses the order number and still returns the same id, so this endpoint accepts
        // either key.
        var plain = (JObject)(await api.GetV1Orders2Async((string)order["order_number"]!))["data"]!;
        var withItems = (JObject)(await api.GetV1Orders2Async(id, include: "items"))["data"]!;
        var hal = await api.GetV1Orders2Async(id, format: "hal");
        Assert.Equal(id, (string)plain["id"]!);
        // Without include=items, the data has no products property at all.
        Assert.Null(plain["products"]);
        Assert.Equal(2, withItems["products"]!.Count());
        // format=hal adds a _links object whose self href is the order's API path.
        Assert.Equal($"/api/v1/orders/{id}", (string)hal["_links"]!["self"]!["href"]!);

        // Replacing the products with 4 x 2.0 gives 8, and the 0.5 discount kept from create
        // brings the total to 7.5.
        var updated = await api.PutV1OrdersAsync(id, new { products = new[] { new { product_id = "tea", sku_id = "tea-1", name = "Tea", price = 2.0, quantity = 4 } } });
        Assert.Equal(7.5, (double)updated["data"]!["total_amount"]!);

        await api.DeleteV1OrdersAsync(id);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.GetV1Orders2Async(id));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.DeleteV1OrdersAsync(id));
    }

    [Fact]
    public async Task Order_create_reports_missing_fields_and_a_taken_order_number()
    {
        var api = await ApiAsync(server);
        // Errors on nested lines carry an indexed path such as products[0].quantity.
        var invalid = await Assert.ThrowsAsync<CalrezoValidationException>(() => api.PostV1OrdersAsync(new { products = new[] { new { product_id = "tea" } } }));
        Assert.Contains(invalid.ValidationErrors, e => e.Field == "products[0].quantity");
        // A call with no body at all is also refused as a validation error.
        await Assert.ThrowsAsync<CalrezoValidationException>(() => api.PostV1OrdersAsync());

        var order = await NewOrderAsync(api);
        // Reusing an existing order number is a conflict.
        await Assert.ThrowsAsync<CalrezoConflictException>(() => api.PostV1OrdersAsync(new { order_number = (string)order["order_number"]!, products = order["products"] }));
    }

    [Fact]
    public async Task Order_list_filters_sorts_and_pages()
    {
        var api = await ApiAsync(server);
        // The ten-character tag goes into each email, so search and customerEmail find only this
        // test's three orders.
        var tag = Guid.NewGuid().ToString("N")[..10];
        var cheap = await NewOrderAsync(api, email: $"a.{tag}@shop.test", price: 1);
        var mid = await NewOrderAsync(api, email: $"b.{tag}@shop.test", price: 2);
        var dear = await NewOrderAsync(api, email: $"c.{tag}@shop.test", price: 10);
        // Only mid is confirmed, which the status filter below relies on.
        await api.PatchOrdersStatusAsync((string)mid["id"]!, new { order_status = "confirmed" });

        // With totals of 22.5, 6.5 and 4.5, sorting by -totalAmount puts dear then mid on page one
        // and cheap alone on page two.
        var first = await api.GetV1OrdersAsync(page: 1, limit: 2, search: tag, sort: "-totalAmount");
        var second = await api.GetV1OrdersAsync(page: 2, limit: 2, search: tag, sort: "-totalAmount");
        Assert.Equal(new[] { dear["id"], mid["id"] }.Select(i => (string)i!), first["orders"]!.Select(o => (string)o["id"]!));
        Assert.True((bool)first["pagination"]!["has_next"]!);
        Assert.Equal((string)cheap["id"]!, (string)second["orders"]![0]!["id"]!);
        Assert.False((bool)second["pagination"]!["has_next"]!);

        var confirmed = await api.GetV1OrdersAsync(search: tag, status: "confirmed");
        // Only mid, at 6.5, falls between 5 and 10; cheap at 4.5 and dear at 22.5 fall outside,
        // and both dates are today in UTC.
        var ranged = await api.GetV1OrdersAsync(customerEmail: tag, minAmount: 5, maxAmount: 10, from: DateTime.UtcNow.ToString("yyyy-MM-dd"), to: DateTime.UtcNow.ToString("yyyy-MM-dd"));
        Assert.Equal((string)mid["id"]!, (string)confirmed["orders"]!.Single()["id"]!);
        Assert.Equal((string)mid["id"]!, (string)ranged["orders"]!.Single()["id"]!);
        // An unknown currency code in the filter is refused rather than matching nothing.
        await Assert.ThrowsAsync<CalrezoValidationException>(() => api.GetV1OrdersAsync(currency: "XYZ"));
    }

    [Fact]
    public async Task Order_statuses_change_one_by_one_and_in_bulk()
    {
        var api = await ApiAsync(server);
        var one = (string)(await NewOrderAsync(api))["id"]!;
        var two = (string)(await NewOrderAsync(api))["id"]!;

        // Changing only the fulfilment status with notes adds a history entry with those notes,
        // read back below through include=history.
        var changed = await api.PatchOrdersStatusAsync(one, new { fulfillment_status = "shipped", notes = "left the store" });
        Assert.Equal("shipped", (string)changed["data"]!["fulfillment_status"]!);
        var history = (await api.GetV1Orders2Async(one, include: "history"))["data"]!["history"]!;
        Assert.Equal("left the store", (string)history.Last()["notes"]!);
        // An unknown order status and an empty body are both refused.
        await Assert.ThrowsAsync<CalrezoValidationException>(() => api.PatchOrdersStatusAsync(one, new { order_status = "lost" }));
        await Assert.ThrowsAsync<CalrezoValidationException>(() => api.PatchOrdersStatusAsync(one));

        // The unknown id fails on its own while the two real orders are updated, so one bad id
        // does not stop the batch.
        var bulk = await api.PatchBulkStatusAsync(new { order_ids = new[] { one, two, "missing" }, order_status = "processing" });
        Assert.Equal(2, (int)bulk["updated"]!);
        Assert.Equal(1, (int)bulk["failed"]!);
        Assert.Equal("processing", (string)(await api.GetV1Orders2Async(two))["data"]!["order_status"]!);
    }

    [Fact]
    public async Task Order_logistics_are_merged_into_the_order()
    {
        var api = await ApiAsync(server);
        var id = (string)(await NewOrderAsync(api))["id"]!;
        // The second patch sends only tracking_number, yet the courier from the first patch
        // survives, so logistics fields are merged rather than replaced.
        await api.PatchOrdersLogisticsAsync(id, new { courier = "van 4" });
        var order = await api.PatchOrdersLogisticsAsync(id, new { tracking_number = "TRK-1" });
        Assert.Equal("van 4", (string)order["data"]!["logistics"]!["courier"]!);
        Assert.Equal("TRK-1", (string)order["data"]!["logistics"]!["tracking_number"]!);
        await Assert.ThrowsAsync<CalrezoValidationException>(() => api.PatchOrdersLogisticsAsync(id));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.PatchOrdersLogisticsAsync("missing", new { courier = "x" }));
    }

    [Fact]
    public async Task Orders_are_upserted_in_bulk_and_cancelled_ones_purged()
    {
        var api = await ApiAsync(server);
        var number = "B-" + Guid.NewGuid().ToString("N");
        var line = new { product_id = "tea", sku_id = "tea-1", name = "Tea", price = 1.0, quantity = 1 };
        // The first two entries have products and are created, the second one without an order
        // number; the third has only an email and fails, which gives created 2 and failed 1.
        var first = await api.PostOrdersBulkAsync(new { orders = new object[] { new { order_number = number, products = new[] { line } }, new { products = new[] { line } }, new { customer_email = "x@shop.test" } } });
        Assert.Equal(2, (int)first["created"]!);
        Assert.Equal(1, (int)first["failed"]!);
        // Sending the same order number again updates that order, and the update needs no
        // products.
        var again = await api.PostOrdersBulkAsync(new { orders = new[] { new { order_number = number, customer_email = "new@shop.test" } } });
        Assert.Equal(1, (int)again["updated"]!);

        // results follow the input order of the created entries, so 0 is the numbered order and 1
        // is the one without a number.
        var kept = (string)first["results"]![0]!["id"]!;
        var cancelled = (string)first["results"]![1]!["id"]!;
        await api.PatchOrdersStatusAsync(cancelled, new { order_status = "cancelled" });
        // The purge takes no filter and removes cancelled orders; Contains is used, so other ids
        // in the answer do not fail the check.
        var purged = await api.DeleteOrdersBulkAsync();
        Assert.Contains(cancelled, purged["ids"]!.Select(i => (string)i!));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.GetV1Orders2Async(cancelled));
        Assert.Equal("new@shop.test", (string)(await api.GetV1Orders2Async(kept))["data"]!["customer_email"]!);
    }

    [Fact]
    public async Task Order_feed_gives_changes_since_the_cursor_and_not_modified_when_none()
    {
        var api = await ApiAsync(server);
        var order = await NewOrderAsync(api);
        await NewOrderAsync(api);

        // since is the first order's own creation time in round-trip format, and that order comes
        // back first, so the bound is inclusive; limit 1 leaves the second order unread, so
        // has_more is true.
        var feed = await api.GetOrdersChangesAsync(since: ((DateTime)order["created"]!).ToUniversalTime().ToString("o"), limit: 1);
        Assert.Equal((string)order["id"]!, (string)feed["orders"]![0]!["id"]!);
        Assert.True((bool)feed["has_more"]!);
        // The cursor resumes after the first page, and include=items adds products to the feed
        // entries.
        var caughtUp = await api.GetOrdersChangesAsync(cursor: (string)feed["cursor"]!, include: "items");
        Assert.False((bool)caughtUp["has_more"]!);
        Assert.NotNull(caughtUp["orders"]![0]!["products"]);

        var cursor = (string)caughtUp["cursor"]!;
        // With nothing changed since the cursor, the answer carries notModified and hands back the
        // same cursor.
        var none = await api.GetOrdersChangesAsync(cursor: cursor);
        Assert.True((bool)none["notModified"]!);
        Assert.Equal(cursor, (string)none["cursor"]!);

        await api.PatchOrdersStatusAsync((string)order["id"]!, new { order_status = "confirmed" });
        var next = await api.GetOrdersChangesAsync(cursor: cursor, wait: 1);
        // After the status change, the order reappears past the cursor as the only entry.
        Assert.Equal("confirmed", (string)next["orders"]!.Single()["order_status"]!);
        // A cursor the server cannot parse is a validation error.
        await Assert.ThrowsAsync<CalrezoValidationException>(() => api.GetOrdersChangesAsync(cursor: "not-a-cursor"));
    }

    [Fact]
    public async Task Order_dashboard_and_analytics_follow_the_stored_orders()
    {
        var api = await ApiAsync(server);
        // GBP figures are compared before and after one new order, so orders from other tests in
        // other currencies do not disturb the check.
        var before = await api.GetV1OrdersDashboardAsync();
        await NewOrderAsync(api, currency: "GBP");
        var after = await api.GetV1OrdersDashboardAsync();
        Assert.Equal(Count(before) + 1, Count(after));
        // The new order adds its total of 5, and the last argument compares to 3 decimal places.
        Assert.Equal(Total(before) + 5, Total(after), 3);

        var today = DateTime.UtcNow.ToString("yyyy-MM-dd");
        var summary = (await api.GetAnalyticsSummaryAsync(today, today, "currency"))["data"]!;
        // The check is at least one, since earlier GBP orders on the server also count.
        Assert.True((int)summary["breakdown"]!["GBP"]!["count"]! >= 1);
        // The last timeseries entry is today, the end of the requested range.
        Assert.Equal(today, (string)summary["timeseries"]!.Last()["date"]!);
        await Assert.ThrowsAsync<CalrezoValidationException>(() => api.GetAnalyticsSummaryAsync(groupBy: "colour"));

        // A currency with no orders yet has no entry, so a missing GBP reads as count 0 and total
        // 0.
        static int Count(JObject d) => (int?)d["data"]!["by_currency"]!["GBP"]?["count"] ?? 0;
        static double Total(JObject d) => (double?)d["data"]!["by_currency"]!["GBP"]?["total_amount"] ?? 0;
    }

    [Fact]
    public async Task Order_exports_come_back_as_wrapped_csv()
    {
        var api = await ApiAsync(server);
        var order = await NewOrderAsync(api, currency: "BHD");

        // Each export answer wraps the CSV in a JSON object with content_type and text; 7 is
        // accepted here, while 5 is refused below.
        var export = await api.GetOrdersExportAsync(7);
        var detailed = await api.GetExportDetailedAsync();
        var summary = await api.GetExportSummaryAsync();
        var dashboard = await api.GetOrdersDashboardExportAsync();
        Assert.Equal("text/csv", (string)export["content_type"]!);
        Assert.Contains($"{order["id"]},{order["order_number"]},", (string)export["text"]!);
        // The detailed export has one row per product line, led by the order id and number; the
        // cup line with quantity 1 and price 3.0 prints as 1,3,3.
        Assert.Contains($"{order["id"]},{order["order_number"]},cup,cup-1,Cup,1,3,3", (string)detailed["text"]!);
        // The summary has a row that starts with the currency code, and the leading newline shows
        // it follows an earlier line.
        Assert.Contains("\nBHD,", (string)summary["text"]!);
        Assert.StartsWith("currency,order_status,count,total_amount\n", (string)dashboard["text"]!);
        await Assert.ThrowsAsync<CalrezoValidationException>(() => api.GetOrdersExportAsync(5));
    }

    [Fact]
    public async Task Order_shipments_use_the_configured_shipping_apps_and_their_rates()
    {
        var api = await ApiAsync(server);
        var id = (string)(await NewOrderAsync(api))["id"]!;

        var apps = await api.GetOrdersShippingAppsAsync(id);
        // The rates come from the configured shipping apps, with quickship charging 2.25 for this
        // order.
        var rates = await api.PostOrdersShippingRatesAsync(id);
        Assert.Equal(new[] { "quickship", "cityrunner" }, apps["data"]!.Select(a => (string)a["key"]!));
        Assert.Equal(2.25, (double)rates["data"]!["rates"]!.Single(r => (string)r["app"]! == "quickship")["amount"]!);

        // Choosing cityrunner sets a shipping amount of 2.5 from its own rate.
        var shipment = (await api.PostOrdersShipmentsAsync(id, new { shipping_app = "cityrunner" }))["data"]!;
        var sid = (string)shipment["shipment_id"]!;
        Assert.Equal(2.5, (double)shipment["shipping_amount"]!);
        await api.PostShipmentsDocumentsAsync(id, sid, new { type = "invoice" });
        // A refresh returns the document added just before and stamps last_refreshed_at.
        var refreshed = await api.PostShipmentsRefreshAsync(id, sid);
        Assert.Equal("invoice", (string)refreshed["data"]!["documents"]![0]!["type"]!);
        Assert.NotNull(refreshed["data"]!["last_refreshed_at"]);
        Assert.Equal("recipient_absent", (string)(await api.PostShipmentsConfirmAbsentAsync(id, sid))["data"]!["status"]!);
        Assert.Equal("cancelled", (string)(await api.PostShipmentsCancelAsync(id, sid, new { reason = "returned" }))["data"]!["status"]!);
        Assert.Equal(sid, (string)(await api.GetOrdersShipmentsAsync(id))["data"]!.Single()["shipment_id"]!);

        // Cancelling an already cancelled shipment is a conflict.
        await Assert.ThrowsAsync<CalrezoConflictException>(() => api.PostShipmentsCancelAsync(id, sid));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.PostShipmentsRefreshAsync(id, "missing"));
        // Creating a shipment with no body is refused.
        await Assert.ThrowsAsync<CalrezoValidationException>(() => api.PostOrdersShipmentsAsync(id));
    }

    [Fact]
    public void An_order_read_without_an_update_time_passes_validation()
    {
        // The JSON has an id and a created time but no update time.
        var order = CalrezoJsonContext.Instance.Deserialize<OrderResponse>("{\"id\":\"o1\",\"created\":\"2024-05-01T10:00:00Z\"}");
        var errors = new List<ValidationResult>();

        // validateAllProperties checks every annotated property, so the missing update time must
        // not count as a validation error.
        Assert.True(Validator.TryValidateObject(order, new ValidationContext(order), errors, validateAllProperties: true));
        Assert.Empty(errors);
    }
}
