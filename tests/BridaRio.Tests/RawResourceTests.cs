/*
 * Calls the raw public API route by route against the shared server and reads the answers as JSON.
 * Products, SKUs, offers, customers, customer groups and branches are created, changed, listed,
 * bulk upserted and deleted. Each record gets a fresh id from NewId, so the tests can share one
 * store, and list checks filter by those ids. SKU lookups always pass the branch id with the SKU
 * id, and missing records surface as CalrezoNotFoundException.
 */
using BridaRio.Exceptions;
using BridaRio.Services;
using Newtonsoft.Json.Linq;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class RawResourceTests(StandInFixture server)
{
    /// <summary>
    /// Appends a GUID in "N" form (32 hex digits, no hyphens) to the prefix, so no other test or
    /// run repeats the id.
    /// </summary>
    private static string NewId(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N");

    /// <summary>
    /// Asks the fixture for a client on each call and keeps only its raw public API service.
    /// </summary>
    private async Task<IPublicApiService> RawAsync() => (await server.ClientAsync()).GetUnderlyingClient().PublicApi;

    [Fact]
    public async Task Products_crud_by_iv_id_on_both_routes_and_list_by_stock()
    {
        var raw = await RawAsync();
        var (stocked, empty) = (NewId("raw-p"), NewId("raw-p"));

        var created = await raw.PostV1ProductsAsync(new { ivId = stocked, nameEn = "Stocked " + stocked, isEnabled = true });
        // A dictionary with PascalCase keys is accepted just like the camelCase anonymous object
        // above; this product gets no SKU and so has no stock.
        await raw.PostV1ProductsAsync(new Dictionary<string, object> { ["IvId"] = empty, ["NameEn"] = "Empty " + stocked });
        await raw.PostV1SkusAsync(new { ivId = NewId("raw-s"), branchIvId = "raw-b", productIvId = stocked, qty = 3 });
        await raw.PutV1ProductsAsync(stocked, new { nameAr = "مخزون" });
        // This product is updated through the route addressed by iv id, the other through the v1
        // route.
        await raw.PutProductsIvAsync(empty, new { isEnabled = false });
        var read = await raw.GetV1Products2Async(stocked);
        // The second product's name contains the first id, so the search matches both, and only
        // the stock filter splits them one each.
        var inStock = await raw.GetV1ProductsAsync(search: stocked, hasStock: true);
        var outOfStock = await raw.GetV1ProductsAsync(search: stocked, hasStock: false);

        Assert.Equal(created["data"]!.Value<string>("id"), read.Value<string>("id"));
        Assert.Equal(("مخزون", true), (read.Value<string>("name_ar"), read.Value<bool>("is_enabled")));
        Assert.Equal(new[] { stocked }, inStock["data"]!.Select(p => p.Value<string>("iv_id")));
        Assert.Equal(new[] { empty }, outOfStock["data"]!.Select(p => p.Value<string>("iv_id")));
        Assert.False((await raw.GetProductsIvAsync(empty)).Value<bool>("is_enabled"));
        // Each product is deleted through one route and then looked up through the other, so both
        // routes must see the deletion.
        await raw.DeleteV1ProductsAsync(stocked);
        await raw.DeleteProductsIvAsync(empty);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => raw.GetProductsIvAsync(stocked));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => raw.GetV1Products2Async(empty));
    }

    [Fact]
    public async Task Products_bulk_upserts_by_iv_id_and_counts_failures()
    {
        var raw = await RawAsync();
        var (known, fresh) = (NewId("raw-bulk"), NewId("raw-bulk"));
        await raw.PostV1ProductsAsync(new { ivId = known, nameEn = "Old" });

        // The first item updates the existing product and the second creates one. The third has
        // only an id and fails, which gives one each of created, updated and failed.
        var answer = await raw.PostProductsBulkAsync(new { products = new object[] { new { ivId = known, nameEn = "New" }, new { ivId = fresh, nameEn = "Fresh" }, new { ivId = NewId("raw-bulk") } } });

        Assert.Equal((1, 1, 1), (answer["data"]!.Value<int>("created"), answer["data"]!.Value<int>("updated"), answer["data"]!.Value<int>("failed")));
        Assert.Equal("New", (await raw.GetProductsIvAsync(known)).Value<string>("name_en"));
        Assert.False(string.IsNullOrEmpty((await raw.GetProductsIvAsync(fresh)).Value<string>("id")));
    }

    [Fact]
    public async Task Bulk_with_async_answers_a_job_that_shows_the_counts()
    {
        using var client = await server.ClientAsync();
        var ivId = NewId("raw-async");

        // EnqueueAsync posts the bulk body to the given path as a job instead of calling the route
        // directly; PollJobAsync then waits for the job's status and result.
        var accepted = await client.GetUnderlyingClient().Queue.EnqueueAsync("/api/v1/skus/bulk",
            new { skus = new[] { new { ivId, branchIvId = "raw-b", productIvId = "p", price = 2.5 } } });
        var job = await client.GetUnderlyingClient().Queue.PollJobAsync(accepted.JobId);

        Assert.Equal("completed", job.Status);
        Assert.Equal(1, ((JObject)job.Result["data"]).Value<int>("created"));
        Assert.Equal(2.5, (await client.GetUnderlyingClient().PublicApi.GetSkusIvAsync(ivId, "raw-b")).Value<double>("price"));
    }

    [Fact]
    public async Task Products_export_comes_back_wrapped_and_module_health_answers()
    {
        var raw = await RawAsync();
        var ivId = NewId("raw-export");
        await raw.PostV1ProductsAsync(new { ivId, nameEn = "Tea, green" });

        // The export is wrapped in JSON holding the content type and the CSV text, not returned as
        // a bare file.
        var export = await raw.GetProductsExportAsync();
        var health = await raw.GetProductsHealthAsync();

        Assert.Equal("text/csv", export.Value<string>("content_type"));
        // The name contains a comma, so CSV quotes that field; the check covers the id, the quoted
        // name and the separator after it.
        Assert.Contains($"{ivId},\"Tea, green\",", export.Value<string>("text"));
        Assert.Equal(("healthy", "products"), (health.Value<string>("status"), health.Value<string>("module")));
    }

    [Fact]
    public async Task Ai_description_draft_is_made_from_the_product_then_replaced()
    {
        var raw = await RawAsync();
        var ivId = NewId("raw-ai");
        // The draft routes take the internal id from the create answer, while GetProductsIvAsync
        // takes the iv id.
        var id = (await raw.PostV1ProductsAsync(new { ivId, nameEn = "Oat milk", brandId = "farm", categoryId = "dairy" }))["data"]!.Value<string>("id")!;

        var made = await raw.PostAiDescriptionDraftAsync(id);
        var stored = await raw.PutAiDescriptionDraftAsync(id, new { descEn = "Creamy oat milk.", context = new { tone = "warm" } });

        Assert.Equal("Oat milk by farm, from our dairy range.", made["data"]!.Value<string>("desc_en"));
        Assert.Equal("Creamy oat milk.", (await raw.GetProductsIvAsync(ivId))["ai_description_draft"]!.Value<string>("desc_en"));
        // Replacing the draft with new text and context changes its context hash.
        Assert.NotEqual(made["data"]!.Value<string>("context_hash"), stored["data"]!.Value<string>("context_hash"));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => raw.PostAiDescriptionDraftAsync(NewId("none")));
    }

    [Fact]
    public async Task Product_photo_builds_urls_and_needs_one_source_an_image()
    {
        var raw = await RawAsync();
        var ivId = NewId("raw-photo");
        await raw.PostV1ProductsAsync(new { ivId, nameEn = "Jam" });

        // One image is named by file with alt text and the other refers to a media id; the answer
        // keeps them in this order.
        await raw.PostProductsPhotoAsync(ivId, new { customImages = new object[] { new { imageName = "jam.png", alt = "Jam jar" }, new { mediaId = "m-1" } } });
        var images = (await raw.GetProductsIvAsync(ivId))["custom_images"]!;

        Assert.Equal(("https://media.example.test/jam.png", "Jam jar"), (images[0]!.Value<string>("url"), images[0]!.Value<string>("alt")));
        Assert.Equal("m-1", images[1]!.Value<string>("media_id"));
        // An image that names both a file and a media id is refused, and the error points at its
        // index in the list.
        var wrong = await Assert.ThrowsAsync<CalrezoValidationException>(() => raw.PostProductsPhotoAsync(ivId, new { customImages = new[] { new { imageName = "a.png", mediaId = "m-2" } } }));
        Assert.Equal("custom_images[0]", wrong.ValidationErrors.Single().Field);
    }

    [Fact]
    public async Task Skus_crud_stock_and_list_through_the_raw_api()
    {
        var raw = await RawAsync();
        var ivId = NewId("raw-sku");

        await raw.PostV1SkusAsync(new { ivId, branchIvId = "raw-b1", productIvId = "p", price = 4, qty = 1 });
        // Put, patch and delete take the branch id as their last argument; the price goes from 4
        // to 5 and the stock from 1 to 9.
        await raw.PutSkusIvAsync(ivId, new { price = 5 }, "raw-b1");
        await raw.PatchIvStockAsync(ivId, new { qty = 9 }, "raw-b1");
        var read = await raw.GetSkusIvAsync(ivId, "raw-b1");
        var list = await raw.GetV1SkusAsync();

        Assert.Equal((5d, 9d), (read.Value<double>("price"), read.Value<double>("qty")));
        // At least one rather than exactly one, because other tests add SKUs to the same store.
        Assert.True(list.Value<int>("total_count") >= 1);
        await raw.DeleteSkusIvAsync(ivId, "raw-b1");
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => raw.GetSkusIvAsync(ivId, "raw-b1"));
    }

    [Fact]
    public async Task Skus_bulk_feed_prices_and_module_health()
    {
        var raw = await RawAsync();
        var (known, fresh) = (NewId("raw-sku"), NewId("raw-sku"));
        await raw.PostV1SkusAsync(new { ivId = known, branchIvId = "raw-b2", productIvId = "p", price = 1 });

        // The known SKU is updated without a product id and the fresh one is created. The repeated
        // fresh id without a branch fails rather than updating it.
        var bulk = await raw.PostSkusBulkAsync(new { skus = new object[] { new { ivId = known, branchIvId = "raw-b2", price = 7 }, new { ivId = fresh, branchIvId = "raw-b2", productIvId = "p", price = 3 }, new { ivId = fresh } } });
        // Keeps only the feed entries for this test's branch, keyed by iv id; ToDictionary throws
        // if the feed lists the same iv id twice for that branch.
        var prices = (await raw.GetSkusFeedPricesAsync())["data"]!.Where(p => p.Value<string>("branch_iv_id") == "raw-b2").ToDictionary(p => p.Value<string>("iv_id")!, p => p.Value<double>("price"));
        var health = await raw.GetSkusHealthAsync();

        Assert.Equal((1, 1, 1), (bulk["data"]!.Value<int>("created"), bulk["data"]!.Value<int>("updated"), bulk["data"]!.Value<int>("failed")));
        Assert.Equal((7d, 3d), (prices[known], prices[fresh]));
        Assert.Equal("skus", health.Value<string>("module"));
    }

    [Fact]
    public async Task Offers_crud_clone_status_and_bulk_through_the_raw_api()
    {
        var raw = await RawAsync();
        var name = NewId("raw-offer");

        var id = (await raw.PostV1OffersAsync(new { name, offerType = "discount", remoteOfferId = name }))["data"]!.Value<string>("id")!;
        await raw.PutV1OffersAsync(id, new { name, offerType = "bundle" });
        await raw.PatchOffersStatusAsync(id, new { status = "active" });
        // The clone is made before the bulk call, so it copies the bundle type, not the later
        // coupon type. It also starts as a draft and has no remote offer id.
        var cloneId = (await raw.PostOffersCloneAsync(id, new { name = name + "-copy" }))["data"]!.Value<string>("id")!;
        var bulk = await raw.PostOffersBulkAsync(new { offers = new[] { new { id, name, offerType = "coupon" } } });
        var (original, clone) = (await raw.GetV1Offers2Async(id), await raw.GetV1Offers2Async(cloneId));
        // The search also matches the clone, whose name extends this one, but the clone is a
        // draft, so the active filter leaves only the original.
        var listed = await raw.GetV1OffersAsync(search: name, isActive: true);

        Assert.Equal(("coupon", true), (original.Value<string>("offer_type"), original.Value<bool>("is_active")));
        Assert.Equal((name + "-copy", "bundle", "draft", null), (clone.Value<string>("name"), clone.Value<string>("offer_type"), clone.Value<string>("status"), clone.Value<string>("remote_offer_id")));
        Assert.Equal(1, bulk["data"]!.Value<int>("processed"));
        Assert.Equal(new[] { id }, listed["offers"]!.Select(o => o.Value<string>("id")));
        await raw.DeleteV1OffersAsync(id);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => raw.PostOffersCloneAsync(id));
    }

    [Fact]
    public async Task Raw_answers_keep_date_strings_as_the_server_sent_them()
    {
        var raw = await RawAsync();

        var created = await raw.PostV1OffersAsync(new { name = NewId("raw-dates"), offerType = "discount", startAt = "2026-06-30T18:00:00+03:00", endAt = "2026-07-01T00:00:00Z" });
        var offer = await raw.GetV1Offers2Async(created["data"]!.Value<string>("id")!);

        // Raw answers are not reparsed as dates, so each string keeps its offset or zone marker
        // exactly as sent.
        Assert.Equal(("2026-06-30T18:00:00+03:00", "2026-07-01T00:00:00Z"), ((string?)offer["start_at"], (string?)offer["end_at"]));
    }

    [Fact]
    public async Task Customers_crud_lookup_search_list_by_statuses_and_addresses()
    {
        var raw = await RawAsync();
        var tag = NewId("raw-c");

        // Both customers share the tag as their last name so that filters can isolate them;
        // customer answers carry the id at the top level, not under data.
        var id = (await raw.PostV1CustomersAsync(new { firstName = "Ana", lastName = tag, email = tag + "@x.test", status = "active" })).Value<string>("id")!;
        await raw.PostV1CustomersAsync(new { firstName = "Ben", lastName = tag, email = tag + "@y.test", status = "suspended" });
        // The update turns Ana into Anna with inactive status, while Ben stays suspended.
        await raw.PutV1CustomersAsync(id, new { firstName = "Anna", lastName = tag, email = tag + "@x.test", status = "inactive" });
        var addressId = (await raw.PostCustomersAddressesAsync(id, new { label = "home", addressLine1 = "1 Road", city = "Doha", country = "QA" })).Value<string>("id")!;
        await raw.PutCustomersAddressesAsync(id, addressId, new { label = "work", addressLine1 = "2 Road", city = "Doha", country = "QA" });
        var addresses = await raw.GetCustomersAddressesAsync(id);
        // Statuses go as one comma-separated value; with the tag search only Anna matches, because
        // Ben is suspended.
        var listed = await raw.GetV1CustomersAsync(status: "active,inactive", search: tag);
        // The search body takes statuses as an array, and suspended matches only Ben.
        var found = await raw.PostCustomersSearchAsync(new { query = tag, status = new[] { "suspended" } });

        Assert.Equal("Anna", (await raw.GetCustomersLookupAsync(email: tag + "@x.test")).Value<string>("first_name"));
        Assert.Equal("work", addresses["data"]![0]!.Value<string>("label"));
        Assert.Equal(new[] { id }, listed["data"]!.Select(c => c.Value<string>("id")));
        Assert.Equal(new[] { "Ben" }, found["data"]!.Select(c => c.Value<string>("first_name")));
        await raw.DeleteCustomersAddressesAsync(id, addressId);
        await raw.DeleteV1CustomersAsync(id);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => raw.GetV1Customers2Async(id));
    }

    [Fact]
    public async Task Customers_bulk_upserts_by_email()
    {
        var raw = await RawAsync();
        var email = NewId("raw-cb") + "@x.test";
        var id = (await raw.PostV1CustomersAsync(new { firstName = "Old", lastName = "L", email })).Value<string>("id")!;

        // The upper-cased email still matches the existing customer, so that customer is updated.
        // The new email creates a customer, and the item without an email fails.
        var bulk = await raw.PostCustomersBulkAsync(new { customers = new object[] { new { firstName = "New", email = email.ToUpperInvariant() }, new { firstName = "Fresh", lastName = "L", email = "f" + email }, new { firstName = "No email" } } });

        Assert.Equal((1, 1, 1), (bulk["data"]!.Value<int>("created"), bulk["data"]!.Value<int>("updated"), bulk["data"]!.Value<int>("failed")));
        Assert.Equal("New", (await raw.GetV1Customers2Async(id)).Value<string>("first_name"));
        Assert.Equal("Fresh", (await raw.GetCustomersLookupAsync(email: "f" + email)).Value<string>("first_name"));
    }

    [Fact]
    public async Task Customer_groups_crud_through_the_raw_api()
    {
        var raw = await RawAsync();
        var name = NewId("raw-g");

        var id = (await raw.PostV1CustomerGroupsAsync(new { name, description = "d" })).Value<string>("id")!;
        await raw.PutV1CustomerGroupsAsync(id, new { name = name + "-2" });
        // With a page size of one, total_count is also the number of the last page, which the test
        // expects to hold the newest group.
        var total = (await raw.GetV1CustomerGroupsAsync(1, 1))["meta"]!.Value<long>("total_count");
        var newest = (await raw.GetV1CustomerGroupsAsync(total, 1))["data"]!.Single();

        Assert.Equal((id, name + "-2"), (newest.Value<string>("id"), newest.Value<string>("name")));
        await raw.DeleteV1CustomerGroupsAsync(id);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => raw.DeleteV1CustomerGroupsAsync(id));
    }

    [Fact]
    public async Task Branches_crud_working_hours_and_list_through_the_raw_api()
    {
        var raw = await RawAsync();
        var ivId = NewId("raw-br");
        var location = new { lat = 25.28, lon = 51.53 };

        var created = await raw.PostV1BranchesAsync(new { ivId, nameEn = "Old town", nameAr = "البلدة", location });
        await raw.PutV1BranchesAsync(ivId, new { ivId, nameEn = "Old town", nameAr = "البلدة", location, active = false });
        // Days are keyed by name, and each day holds either open and close times or a closed flag.
        await raw.PutBranchesWorkingHoursAsync(ivId, new { monday = new { open = "09:00", close = "17:00" }, sunday = new { closed = true } });
        var read = await raw.GetV1Branches2Async(ivId);
        // Searches within 1 km of the branch's own location, limited to inactive branches and this
        // id.
        var listed = await raw.GetV1BranchesAsync(search: ivId, active: false, nearLat: 25.28, nearLon: 51.53, radiusKm: 1);

        Assert.Equal(created["data"]!.Value<string>("id"), read.Value<string>("id"));
        Assert.Equal(("17:00", false), (read["working_hours"]!["monday"]!.Value<string>("close"), read.Value<bool>("active")));
        Assert.Equal(new[] { ivId }, listed["branches"]!.Select(b => b.Value<string>("iv_id")));
        await Assert.ThrowsAsync<CalrezoValidationException>(() => raw.PutBranchesWorkingHoursAsync(ivId, new { someday = new { open = "09:00" } }));
        await raw.DeleteV1BranchesAsync(ivId);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => raw.GetV1Branches2Async(ivId));
    }

    [Fact]
    public async Task Branches_bulk_upserts_by_iv_id()
    {
        var raw = await RawAsync();
        var (known, fresh) = (NewId("raw-brb"), NewId("raw-brb"));
        var location = new { lat = 1.0, lon = 2.0 };
        await raw.PostBranchesBulkAsync(new { branches = new[] { new { ivId = known, nameEn = "Old", nameAr = "قديم", location } } });

        // The known branch is updated with only a new English name, and the fresh branch is
        // created with both names and a location. The last item has neither the Arabic name nor a
        // location, and it fails.
        var bulk = await raw.PostBranchesBulkAsync(new { branches = new object[] { new { ivId = known, nameEn = "New" }, new { ivId = fresh, nameEn = "Fresh", nameAr = "جديد", location }, new { ivId = NewId("raw-brb"), nameEn = "No location" } } });

        Assert.Equal((1, 1, 1), (bulk["data"]!.Value<int>("created"), bulk["data"]!.Value<int>("updated"), bulk["data"]!.Value<int>("failed")));
        var (updated, made) = (await raw.GetV1Branches2Async(known), await raw.GetV1Branches2Async(fresh));
        // The partial update keeps the Arabic name that was already stored.
        Assert.Equal(("New", "قديم"), (updated.Value<string>("name_en"), updated.Value<string>("name_ar")));
        // A branch created through bulk comes back with status New and active set.
        Assert.Equal(("New", true), (made.Value<string>("status"), made.Value<bool>("active")));
    }
}
