/*
 * Exercises the SKU API against the shared server fixture through two entry points: the fluent
 * builders reached by client.Skus() and the lower-level SkUs service from GetUnderlyingClient().
 * Each server test asks the fixture for an authenticated client and creates SKUs under fresh
 * random keys, then reads, updates, queries or deletes them and checks the stored fields. A SKU is
 * addressed by its iv id plus a branch, so one iv id can exist in several branches at once. The
 * last test needs no server and reads JSON payloads through CalrezoJsonContext.
 */
using BridaRio.Exceptions;
using BridaRio.Models;
using BridaRio.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BridaRio.Tests;

/// <summary>
/// Joining the named collection gives every test class in it the same fixture instance, and xUnit
/// does not run tests of one collection in parallel.
/// </summary>
[Collection("stand-in")]
public sealed class SkuTests(StandInFixture server)
{
    /// <summary>
    /// The key is the prefix plus the first 10 hex digits of a new GUID in "N" format, so Key("S")
    /// yields 11 characters, and repeated runs or other tests on the same server never reuse an iv
    /// or product id.
    /// </summary>
    private static string Key(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];

    [Fact]
    public async Task Create_stores_the_sku_per_branch_and_reads_it_back()
    {
        using var client = await server.ClientAsync();
        var skus = client.GetUnderlyingClient().SkUs;
        var (iv, product) = (Key("S"), Key("P"));

        // Every optional field is filled here; WithStock(10, 20) sets quantity and maximum
        // quantity, which come back as Qty 10 and MaxQty 20.
        var created = await client.Skus().Create().ForProduct(product).InBranch("B1").WithIvId(iv).WithPrice(9.5)
            .WithStock(10, 20).WithReorderThreshold(3).AsAvailable().WithBarcode("1234567890123")
            .WithMarketplaceIds(m => m.Amazon("AMZ-1", "B000000001").Noon("N-1")).ExecuteAsync();
        // The same iv id in branch B2 makes a second, separate record; only Qty is set, and the
        // last assertion shows Available then comes back false.
        var other = await skus.CreateAsync(new SkuRequest("B2", iv, product) { Qty = 2 });
        var read = await skus.GetByIvIdAsync(iv, "B1");

        // Different ids prove the branch is part of the key, and the lookup with branch B1 returns
        // the builder's record, not the B2 one.
        Assert.NotEqual(created.Id, other.Id);
        Assert.Equal(created.Id, read.Id);
        // The integers given to the builder come back as doubles, so the expected tuple writes
        // them as 10.0, 20.0 and 3.0.
        Assert.Equal((product, "B1", 9.5, 10.0, 20.0, 3.0, true), (read.ProductIvId, read.BranchIvId, read.Price, read.Qty, read.MaxQty, read.ReorderThreshold, read.Available));
        Assert.Equal(("1234567890123", "B000000001", "N-1"), (read.Barcode, read.AmazonAsin, read.NoonNsku));
        // Hash is never sent by the test, so a non-empty value shows the server fills it on
        // create.
        Assert.False(string.IsNullOrEmpty(read.Hash));
        Assert.Equal(("B2", 2.0, false), (other.BranchIvId, other.Qty, other.Available));
    }

    [Fact]
    public async Task Update_replaces_only_the_fields_sent()
    {
        using var client = await server.ClientAsync();
        var iv = Key("S");
        await client.Skus().Create().ForProduct(Key("P")).InBranch("B1").WithIvId(iv).WithPrice(5).WithStock(4).WithBarcode("12345678").ExecuteAsync();

        // Only price and stock are sent, so the barcode set at creation must survive, which the
        // first assertion checks.
        var priced = await client.Skus().Update(iv, "B1").WithPrice(7).WithStock(6, 9).ExecuteAsync();
        // Without a branch the update still reaches the SKU created in B1, and sending only
        // availability leaves the price of 7 in place.
        var unavailable = await client.Skus().Update(iv).SetAvailability(false).ExecuteAsync();
        // The request carries only Gtin, so the price of 7 from the earlier update is kept.
        var viaService = await client.GetUnderlyingClient().SkUs.UpdateAsync(iv, new SkuRequest { Gtin = "87654321" }, "B1");

        Assert.Equal((7.0, 6.0, 9.0, "12345678"), (priced.Price, priced.Qty, priced.MaxQty, priced.Barcode));
        Assert.True(priced.Updated >= priced.Created);
        Assert.Equal((7.0, false), (unavailable.Price, unavailable.Available));
        Assert.Equal(("87654321", 7.0), (viaService.Gtin, viaService.Price));
    }

    [Fact]
    public async Task Stock_builder_sets_quantity_and_marks_out_of_stock()
    {
        using var client = await server.ClientAsync();
        var iv = Key("S");
        await client.Skus().Create().ForProduct(Key("P")).InBranch("B1").WithIvId(iv).WithPrice(5).WithStock(4).AsAvailable().ExecuteAsync();

        // SetQuantity changes Qty alone; Available stays true and the created price of 5 is
        // untouched.
        var counted = await client.Skus().UpdateStock(iv, "B1").SetQuantity(12).ExecuteAsync();
        // MarkAsOutOfStock yields Qty 0 and Available false in one call.
        var empty = await client.Skus().UpdateStock(iv, "B1").MarkAsOutOfStock().ExecuteAsync();
        var restocked = await client.GetUnderlyingClient().SkUs.UpdateStockAsync(iv, new SkuStockUpdateRequest(iv, "B1") { Qty = 3, Available = true }, "B1");

        Assert.Equal((12.0, true, 5.0), (counted.Qty, counted.Available, counted.Price));
        Assert.Equal((0.0, false), (empty.Qty, empty.Available));
        Assert.Equal((3.0, true), (restocked.Qty, restocked.Available));
    }

    [Fact]
    public async Task Delete_removes_the_sku_and_an_unknown_one_is_not_found()
    {
        using var client = await server.ClientAsync();
        var skus = client.GetUnderlyingClient().SkUs;
        var iv = Key("S");
        await client.Skus().Create().ForProduct(Key("P")).InBranch("B1").WithIvId(iv).ExecuteAsync();
        await skus.CreateAsync(new SkuRequest("B2", iv, Key("P")));

        // The builder's delete reports success as true, while the service delete below returns
        // nothing to check.
        Assert.True(await client.Skus().Delete(iv, "B1").ExecuteAsync());
        await skus.DeleteAsync(iv, "B2");

        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => skus.GetByIvIdAsync(iv, "B1"));
        // Deleting a SKU that is already gone throws through the builder rather than returning
        // false.
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => client.Skus().Delete(iv, "B2").ExecuteAsync());
    }

    [Fact]
    public async Task Query_filters_pages_and_ListAll_reads_to_the_last_page()
    {
        using var client = await server.ClientAsync();
        var product = Key("P");
        // Each added SKU shares one product, gets a fresh iv id and a reorder threshold of 5, so
        // the quantities decide which count as low stock.
        async Task Add(string branch, double qty, bool available) =>
            await client.Skus().Create().ForProduct(product).InBranch(branch).WithIvId(Key("S"))
                .WithStock(qty).WithReorderThreshold(5).AsAvailable(available).ExecuteAsync();
        await Add("B1", 50, true);
        await Add("B1", 5, true);
        await Add("B2", 1, false);

        // B1 holds two SKUs, so with Take(1) the first page has one of them, TotalCount 2 and
        // HasNext true.
        var first = await client.Skus().Query().ForProduct(product).InBranch("B1").Take(1).ExecuteAsync();
        var last = await client.Skus().Query().ForProduct(product).InBranch("B1").Page(2).Take(1).ExecuteAsync();
        // Quantities at or below the threshold count as low: 1 and 5 are returned, 50 is not; the
        // sort makes the check independent of server order.
        var low = await client.Skus().Query().ForProduct(product).LowStockOnly().ExecuteAsync();
        // AvailableOnly drops the unavailable B2 SKU, leaving only the one with quantity 5.
        var lowAndAvailable = await client.Skus().Query().ForProduct(product).LowStockOnly().AvailableOnly().ExecuteAsync();
        // Three SKUs at Limit 2 span two pages, so three distinct iv ids prove ListAllAsync
        // followed HasNext to the last page.
        var all = await client.GetUnderlyingClient().SkUs.ListAllAsync(new SkuListRequest { ProductId = product, Limit = 2 });

        Assert.Equal((1, 2, true), (first.Count, first.TotalCount, first.HasNext));
        Assert.Equal((2, false), (last.Page, last.HasNext));
        Assert.NotEqual(first.Data[0].IvId, last.Data[0].IvId);
        Assert.Equal(new[] { 1.0, 5.0 }, low.Data.Select(s => s.Qty!.Value).OrderBy(q => q));
        Assert.Equal(5.0, Assert.Single(lowAndAvailable.Data).Qty);
        Assert.Equal(3, all.Select(s => s.IvId).Distinct().Count());
    }

    [Fact]
    public async Task Bad_input_fails_before_any_request_and_a_taken_key_conflicts()
    {
        using var client = await server.ClientAsync();
        var skus = client.GetUnderlyingClient().SkUs;
        var iv = Key("S");

        // Without ForProduct the builder refuses at ExecuteAsync with InvalidOperationException,
        // so no SKU is created.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.Skus().Create().InBranch("B1").WithIvId(iv).ExecuteAsync());
        // A maximum of 3 below a quantity of 5 is rejected by WithStock itself, before
        // ExecuteAsync is ever reached.
        Assert.Throws<ArgumentException>(() => client.Skus().Create().WithStock(5, 3));
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.Skus().UpdateStock(iv, "B1").ExecuteAsync());
        // Setting a quantity and marking out of stock contradict each other, and the second call
        // throws at once.
        Assert.Throws<InvalidOperationException>(() => client.Skus().UpdateStock(iv, "B1").SetQuantity(5).MarkAsOutOfStock());
        Assert.Throws<ArgumentOutOfRangeException>(() => client.Skus().Query().Take(101));
        await Assert.ThrowsAsync<CalrezoValidationException>(() => skus.ListAsync(new SkuListRequest { Page = 0 }));

        await skus.CreateAsync(new SkuRequest("B1", iv, Key("P")));
        // The builder wraps the server's conflict in an InvalidOperationException with the
        // CalrezoConflictException as its inner exception, whereas the service call below surfaces
        // it unwrapped.
        var taken = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            client.Skus().Create().ForProduct(Key("P")).InBranch("B1").WithIvId(iv).ExecuteAsync());
        Assert.IsType<CalrezoConflictException>(taken.InnerException);
        await Assert.ThrowsAsync<CalrezoConflictException>(() => skus.CreateAsync(new SkuRequest("B1", iv, Key("P"))));
    }

    [Fact]
    public void List_and_create_responses_read_through_the_json_context()
    {
        var json = CalrezoJsonContext.Instance;
        // The type is found by name in the models assembly and used as a runtime Type, so the
        // non-generic DeserializeObject overload is needed.
        var createType = typeof(SkuResponse).Assembly.GetType("BridaRio.Models.SkuCreateResponse")!;

        // Snake_case keys such as iv_id and total_count must map onto IvId and TotalCount, and
        // meta is read as a string-keyed map.
        var listed = json.Deserialize<SkuListResponse>("{\"data\":[{\"iv_id\":\"S1\",\"qty\":2.5}],\"page\":2,\"limit\":1," +
            "\"count\":1,\"total_count\":3,\"has_next\":true,\"meta\":{\"branch\":\"B1\"}}");
        var created = JsonConvert.DeserializeObject(
            "{\"data\":{\"created\":\"2024-05-01T10:00:00Z\",\"updated\":\"2024-05-01T10:00:00Z\",\"organization_id\":\"o\",\"u_id\":\"u\"," +
            "\"product_id\":\"p\",\"category_id\":\"c\",\"barcode\":\"12345678\",\"hash\":\"h\",\"price\":null,\"qty\":2.5," +
            "\"max_qty\":null,\"buffer\":1.5,\"reorder_threshold\":null},\"message\":\"SKU created\",\"timestamp\":\"t\"}",
            createType, json.DefaultSettings);

        Assert.Equal(("S1", 2.5), (Assert.Single(listed.Data).IvId, listed.Data[0].Qty));
        Assert.Equal((2, 1, 3, true, "B1"), (listed.Page, listed.Limit, listed.TotalCount, listed.HasNext, (string)listed.Meta["branch"]));
        // Serializing back and parsing as JObject checks values by JSON key: qty and buffer keep
        // their fractions, and a null max_qty is written as JSON null, not dropped.
        var data = JObject.Parse(JsonConvert.SerializeObject(created))["data"]!;
        Assert.Equal((2.5, 1.5, JTokenType.Null), ((double)data["qty"]!, (double)data["buffer"]!, data["max_qty"]!.Type));
    }
}
