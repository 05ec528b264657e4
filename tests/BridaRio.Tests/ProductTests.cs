/*
 * Tests exercise products through two paths, the fluent builders from client.Products() and the
 * Products service of the underlying client, and check that both store and read back the same
 * records. Each test works on its own ids, from NewId or a unique category, so it stays apart from
 * the rest of the shared server. The last two tests plug in a FaultHandler. Its call count shows
 * that invalid input sends no request, and that a create answered 503 is sent again while a
 * conflict is not.
 */
using BridaRio.Client;
using BridaRio.Exceptions;
using BridaRio.Models;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class ProductTests(StandInFixture server)
{
    /// <summary>
    /// The prefix keeps ids readable per test, while the GUID makes them unique.
    /// </summary>
    private static string NewId(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N");

    /// <summary>
    /// Builds a valid, enabled product with both names; the category and fast-moving flag vary for
    /// the list and stream tests.
    /// </summary>
    private static ProductRequest Product(string ivId, string category = "general", bool fastMoving = false) =>
        new(ivId) { NameEn = "Milk " + ivId, NameAr = "حليب", CategoryId = category, IsFastMoving = fastMoving, IsEnabled = true };

    [Fact]
    public async Task Create_stores_the_product_and_reads_it_back()
    {
        using var client = await server.ClientAsync();
        var products = client.GetUnderlyingClient().Products;
        var ivId = NewId("create");

        // The builder sends every field, while the service create below uses the minimal helper
        // product under a separate id.
        var built = await client.Products().Create().WithIvId(ivId).WithName("Milk", "حليب").WithDescription("Fresh", "طازج")
            .WithPrice(100, 15).InCategory("dairy").WithBrand("farm").WithBarcode("12345678")
            .WithImages("https://img.test/a.png", "https://img.test/b.png").WithAttributes(a => a.Gtin("1234567890123").IsFastMoving())
            .ExecuteAsync();
        var created = await products.CreateAsync(Product(ivId + "-svc"));
        var read = await products.GetByIvIdAsync(ivId);

        Assert.Equal((ivId, "Milk", "حليب", "Fresh", "dairy", "farm", "12345678", "1234567890123"),
            (read.IvId, read.NameEn, read.NameAr, read.DescEn, read.CategoryId, read.BrandId, read.Barcode, read.Gtin));
        // With price 100 and VAT value 15, the after-VAT price comes back as 115 once rounded to
        // two places, which hides floating-point error.
        Assert.Equal((100d, 15d, 115d), (read.AveragePrice, read.VatValue, Math.Round(read.AveragePriceAfterVat!.Value, 2)));
        // Only the second image URL appears among the secondary images, so the first one is kept
        // out of that list.
        Assert.Equal(new[] { "https://img.test/b.png" }, read.SecondaryImagesUrls);
        Assert.True(read.IsFastMoving);
        // The builder's result and the later read share id and hash, so both describe the same
        // stored record.
        Assert.Equal((built.Id, built.Hash), (read.Id, read.Hash));
        Assert.False(string.IsNullOrEmpty(read.OrganizationId));
        Assert.NotEqual(built.Id, created.Id);
        Assert.Equal(ivId + "-svc", created.IvId);
        // Created is compared with the UTC clock, with a minute of slack.
        Assert.True(created.Created > DateTime.UtcNow.AddMinutes(-1));
    }

    [Fact]
    public async Task Update_changes_the_fields_sent_and_keeps_the_rest()
    {
        using var client = await server.ClientAsync();
        var products = client.GetUnderlyingClient().Products;
        var ivId = NewId("update");
        var created = await products.CreateAsync(Product(ivId, "bakery"));

        // The builder sends name, price 5 and the disabled flag, and the category set at create
        // stays bakery.
        var built = await client.Products().Update(ivId).WithName("Bread", "خبز").WithPrice(5).Disable().ExecuteAsync();
        // The service update sends names and IsFastMoving only, yet the price of 5 and the
        // disabled state from the builder update remain.
        var updated = await products.UpdateAsync(ivId, new ProductRequest(ivId) { NameEn = "Rye", NameAr = "جاودار", IsFastMoving = true });

        Assert.Equal(("Bread", 5d, false, "bakery"), (built.NameEn, built.AveragePrice, built.IsEnabled, built.CategoryId));
        Assert.Equal(("Rye", 5d, true, false), (updated.NameEn, updated.AveragePrice, updated.IsFastMoving, updated.IsEnabled));
        Assert.Equal(created.Id, updated.Id);
        // The hash changes with the content, while the id stays the same.
        Assert.NotEqual(created.Hash, updated.Hash);
        Assert.True(updated.Updated >= created.Updated);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => products.UpdateAsync(ivId + "-none", Product(ivId + "-none")));
    }

    [Fact]
    public async Task Partial_update_needs_no_names_and_keeps_unsent_lists()
    {
        using var client = await server.ClientAsync();
        var request = new ProductRequest(NewId("partial"))
        {
            NameEn = "Jam", NameAr = "مربى", SecondaryImagesUrls = ["https://img.test/x.png"], RelatedSkus = ["S1"], Generics = ["G1"]
        };
        await client.GetUnderlyingClient().Products.CreateAsync(request);

        // Only the price is sent, and the update still passes without names, keeping Jam.
        var updated = await client.Products().Update(request.IvId).WithPrice(45).ExecuteAsync();
        // A blank name, by contrast, is refused with the English-name message.
        var blank = await Assert.ThrowsAsync<CalrezoValidationException>(() => client.Products().Update(request.IvId).WithName(" ").ExecuteAsync());
        // The request has no IvId, yet the answer carries the id from the call and keeps the price
        // of 45.
        var typed = await client.GetUnderlyingClient().Products.UpdateAsync(request.IvId, new ProductRequest { NameEn = "Tea", NameAr = "شاي" });

        Assert.Equal((45d, "Jam"), (updated.AveragePrice, updated.NameEn));
        Assert.Equal((request.IvId, "Tea", 45d), (typed.IvId, typed.NameEn, typed.AveragePrice));
        // Lists that neither update sent keep their values from create.
        Assert.Equal(["https://img.test/x.png", "S1", "G1"], updated.SecondaryImagesUrls.Concat(updated.RelatedSkus).Concat(updated.Generics));
        Assert.Equal("Product validation failed: English name is required", blank.Message);
    }

    [Fact]
    public async Task Constructors_normalise_ids_as_their_setters_do()
    {
        using var client = await server.ClientAsync();
        var api = client.GetUnderlyingClient();
        var (ivId, code) = (NewId("ctor"), "gen" + Guid.NewGuid().ToString("N")[..8]);

        // The constructor trims the spaces around the id, so the read with the bare id finds it.
        await api.Products.CreateAsync(new ProductRequest($" {ivId} ") { NameEn = "Tea", NameAr = "شاي" });
        await api.PublicApi.PostV1GenericsAsync(GenericRequest.Create(code, "Paracetamol"));

        Assert.Equal(ivId, (await api.Products.GetByIvIdAsync(ivId)).IvId);
        // The generic is found with the upper-cased code, so the lookup does not depend on the
        // case used at create.
        Assert.Equal("Paracetamol", (string)(await api.PublicApi.GetGenericsCodeAsync(code.ToUpperInvariant()))["name_en"]!);
    }

    [Fact]
    public async Task Delete_removes_the_product_and_an_unknown_one_is_not_found()
    {
        using var client = await server.ClientAsync();
        var products = client.GetUnderlyingClient().Products;
        var ivId = NewId("delete");
        await products.CreateAsync(Product(ivId));
        await products.CreateAsync(Product(ivId + "-svc"));

        // The builder delete reports true, while the service delete returns no value.
        Assert.True(await client.Products().Delete(ivId).ExecuteAsync());
        await products.DeleteAsync(ivId + "-svc");

        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => products.GetByIvIdAsync(ivId));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => products.DeleteAsync(ivId + "-svc"));
    }

    [Fact]
    public async Task List_pages_and_filters_by_the_query()
    {
        using var client = await server.ClientAsync();
        var products = client.GetUnderlyingClient().Products;
        var category = NewId("list");
        foreach (var n in new[] { "a", "b", "c" })
            await products.CreateAsync(Product($"{category}-{n}", category, fastMoving: n != "b"));

        // Fast-moving and enabled leave a and c; with one item per page, page 2 holds c,
        // TotalCount is 2 and there is no next page.
        var page = await client.Products().Query().InCategory(category).FastMovingOnly().EnabledOnly().Page(2).Take(1).ExecuteAsync();
        // Searching with an upper-case B still finds b, so the search ignores case.
        var search = await products.ListAsync(new ProductListRequest { Search = category + "-B", Limit = 10 });

        Assert.Equal((2, 1, 1, 2, false), (page.Page, page.Limit, page.Count, page.TotalCount, page.HasNext));
        Assert.Equal(category + "-c", Assert.Single(page.Data).IvId);
        Assert.Equal(category + "-b", Assert.Single(search.Data).IvId);
    }

    [Fact]
    public async Task ListAll_and_Stream_page_until_the_server_has_no_next_page()
    {
        using var client = await server.ClientAsync();
        var products = client.GetUnderlyingClient().Products;
        var category = NewId("stream");
        for (var n = 0; n < 3; n++)
            await products.CreateAsync(Product($"{category}-{n}", category, fastMoving: n > 0));
        var seen = new System.Collections.Concurrent.ConcurrentBag<string>();

        // Although Page is 5, all three products come back in order, read in pages of 2 until the
        // server reports no next page.
        var all = await products.ListAllAsync(new ProductListRequest { CategoryId = category, Limit = 2, Page = 5 });
        // Only products 1 and 2 are fast moving, so two are processed; the callback may run two at
        // a time, hence the concurrent bag and the sorted compare.
        var streamed = await client.Products().Stream().InCategory(category).Where(p => p.IsFastMoving)
            .Process(p => { seen.Add(p.IvId); return Task.CompletedTask; }).WithConcurrency(2).ProcessAllAsync();
        // Take(1) stops the stream after one product.
        var taken = await client.Products().Stream().InCategory(category).Take(1).ProcessAllAsync();

        Assert.Equal(new[] { "0", "1", "2" }.Select(n => $"{category}-{n}"), all.Select(p => p.IvId));
        Assert.Equal((2, 0, false), (streamed.ProcessedCount, streamed.ErrorCount, streamed.WasCancelled));
        Assert.Equal(new[] { "1", "2" }.Select(n => $"{category}-{n}"), seen.OrderBy(s => s));
        Assert.Equal(1, taken.ProcessedCount);
    }

    [Fact]
    public async Task Invalid_requests_are_refused_before_any_request_is_sent()
    {
        // The rule returns null for every call, so no fault is set up; the test reads only the
        // handler's call count.
        var handler = new FaultHandler((_, _) => null);
        using var client = CalrezoClient.Create(server.Configuration(), new HttpClient(handler));
        await client.WithAuthenticationAsync(StandInFixture.Jwt());
        var products = client.GetUnderlyingClient().Products;
        // The count is taken after login, and the final assert shows that none of the refused
        // calls below reached the handler.
        var calls = handler.Calls;

        var noArabic = await Assert.ThrowsAsync<CalrezoValidationException>(() =>
            products.CreateAsync(new ProductRequest(NewId("invalid")) { NameEn = "Milk", AveragePriceAfterVat = -1 }));
        // A limit of 101 is refused here, and Take(101) below is refused at once by the query
        // builder.
        await Assert.ThrowsAsync<CalrezoValidationException>(() => products.ListAsync(new ProductListRequest { Limit = 101 }));
        // A builder create without an IvId fails with InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.Products().Create().WithName("Milk", "حليب").ExecuteAsync());
        // WithPrice, Take and Delete throw synchronously, so Assert.Throws is used rather than
        // ThrowsAsync.
        Assert.Throws<ArgumentOutOfRangeException>(() => client.Products().Create().WithPrice(10, 61));
        Assert.Throws<ArgumentOutOfRangeException>(() => client.Products().Query().Take(101));
        Assert.Throws<ArgumentException>(() => client.Products().Delete(" "));

        Assert.Equal("Product validation failed: Arabic name is required; AveragePriceAfterVat cannot be negative", noArabic.Message);
        Assert.Equal(calls, handler.Calls);
    }

    [Fact]
    public async Task Service_retries_a_write_answered_5xx_but_not_a_conflict()
    {
        // Only the first create POST is answered 503, since call 1 is the login; the repeated POST
        // and every later call pass through.
        var handler = new FaultHandler((r, call) =>
            r.Method == HttpMethod.Post && r.RequestUri!.AbsolutePath == "/api/v1/products" && call == 2 ? FaultHandler.Status(503) : null);
        using var client = CalrezoClient.Create(server.Configuration(), new HttpClient(handler));
        await client.WithAuthenticationAsync(StandInFixture.Jwt());
        var products = client.GetUnderlyingClient().Products;
        var ivId = NewId("retry");

        var created = await products.CreateAsync(Product(ivId));
        var afterCreate = handler.Calls;
        // A conflict is not retried, so this create adds exactly one call.
        await Assert.ThrowsAsync<CalrezoConflictException>(() => products.CreateAsync(Product(ivId)));

        Assert.Equal(ivId, created.IvId);
        Assert.Equal(4, afterCreate); // login, 503, POST again, read back
        Assert.Equal(afterCreate + 1, handler.Calls);
    }
}
