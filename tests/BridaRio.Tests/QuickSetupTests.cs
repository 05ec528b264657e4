/*
 * Runs quick setup against the server shared by the test collection and reads the results back
 * through the underlying API. The first test runs the same builder twice to check the created
 * counts, the derived prices and that a rerun creates nothing. The second test sends a refused
 * token. The third test starts its own fixture so the store begins empty, which means it must
 * initialize and dispose that fixture itself.
 */
using BridaRio.Client;
using BridaRio.Models;

namespace BridaRio.Tests;

/// <summary>
/// Classes in one xUnit collection share a single server and do not run in parallel, so no other
/// test can race on the fixed sample ids used here.
/// </summary>
[Collection("stand-in")]
public sealed class QuickSetupTests(StandInFixture server)
{
    [Fact]
    public async Task Quick_setup_creates_samples_and_skus_and_a_second_run_skips_them()
    {
        using var client = await server.ClientAsync();
        var api = client.GetUnderlyingClient();
        // Counter behind the barcode factory: Interlocked.Increment yields 1, 2, 3 and so on, so
        // the first barcode is 77000001.
        var barcodes = 0;
        // A local function so that both runs get identical builders; 3 sample products times 2
        // sample branches gives the 6 SKUs asserted below.
        QuickSetupBuilder Setup() => client.QuickSetup().WithSampleProducts(3).WithSampleBranches(2).CreateSkusAutomatically()
            .ConfigureProducts(p => p.WithVatPercentage(0.05).WithDefaultBarcode(() => $"7700{Interlocked.Increment(ref barcodes):D4}"))
            .ConfigureBranches(b => b.WithLocation(21.5, 39.2).WithDefaultStatus(BranchStatus.Published))
            .WithTimeout(TimeSpan.FromSeconds(30));

        // The sample ids are fixed (SAMPLE-PROD-001...), and this is the only test that makes them.
        var first = await Setup().ExecuteAsync(StandInFixture.Jwt());
        var second = await Setup().ExecuteAsync(StandInFixture.Jwt());
        var product = await api.Products.GetByIvIdAsync("SAMPLE-PROD-002");
        var branch = await api.Branches.GetByIvIdAsync("SAMPLE-BRANCH-001");
        // The SKU id joins the product id and the branch id with a hyphen, and the lookup also
        // needs the branch id.
        var sku = await api.SkUs.GetByIvIdAsync("SAMPLE-PROD-002-SAMPLE-BRANCH-001", "SAMPLE-BRANCH-001");

        Assert.True(first.Success && second.Success, string.Join("; ", first.Errors.Concat(second.Errors).Select(e => e.Description)));
        Assert.Equal((3, 2, 6), (first.CreatedProductCount, first.CreatedBranchCount, first.CreatedSkuCount));
        Assert.Equal((0, 0, 0), (second.CreatedProductCount, second.CreatedBranchCount, second.CreatedSkuCount));
        Assert.Equal((first.ExistingProductCount + 3, first.ExistingBranchCount + 2), (second.ExistingProductCount, second.ExistingBranchCount));
        // VAT of 0.05 on the 70 average price is 5, and 70 plus 5 is 73.5; rounding hides
        // floating-point error in the after-VAT value.
        Assert.Equal((70d, 5d, 73.5), (product.AveragePrice, product.VatValue, Math.Round(product.AveragePriceAfterVat!.Value, 2)));
        Assert.Equal((21.51, "Published"), (Math.Round(branch.Location.Lat, 2), branch.Status));
        Assert.Equal((product.Barcode, 70d), (sku.Barcode, sku.Price));
    }

    [Fact]
    public async Task Quick_setup_with_a_refused_token_records_the_failed_exchange_and_creates_nothing()
    {
        using var client = await server.ClientAsync();

        var result = await client.QuickSetup().WithSampleProducts(1).ExecuteAsync("not-a-jwt");

        Assert.False(result.Success);
        Assert.IsType<BridaRio.Exceptions.CalrezoInitializationException>(Assert.Single(result.Errors).Exception);
        Assert.Equal(0, result.CreatedProductCount);
    }

    [Fact]
    public async Task Setup_summary_says_what_an_empty_store_needs_and_when_it_was_read()
    {
        // A private fixture instead of the shared one, so no products or branches exist before the
        // first summary.
        var empty = new StandInFixture();
        await empty.InitializeAsync();
        try
        {
            using var client = new BaseCalrezoClient(empty.Configuration());

            var before = await client.QuickSetupAsync(StandInFixture.Jwt());
            await client.Products.CreateAsync(new ProductRequest("summary-1") { NameEn = "Tea", NameAr = "شاي" });
            var after = await client.QuickSetupAsync(StandInFixture.Jwt());

            Assert.Equal((true, 0, true, true), (before.Success, before.ExistingProductCount, before.NeedsProductSetup, before.NeedsBranchSetup));
            Assert.Equal((true, 1, false, true), (after.Success, after.ExistingProductCount, after.NeedsProductSetup, after.NeedsBranchSetup));
            // The first summary must finish before the second starts, and Duration must equal
            // exactly CompletedAt minus StartedAt.
            Assert.True(before.CompletedAt >= before.StartedAt && before.CompletedAt <= after.StartedAt);
            Assert.Equal(before.CompletedAt - before.StartedAt, before.Duration);
        }
        finally
        {
            await empty.DisposeAsync();
        }
    }
}
