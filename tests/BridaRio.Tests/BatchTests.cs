using BridaRio.Client;
using BridaRio.Exceptions;
using BridaRio.Models;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class BatchTests(StandInFixture server)
{
    /// <summary>
    /// The prefix, a hyphen and a 32-digit hex GUID, so every call gives an id no other test has
    /// used.
    /// </summary>
    private static string NewId(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N");

    [Fact]
    public async Task Batch_creates_product_branch_and_sku_in_order()
    {
        using var client = await server.ClientAsync();
        var (product, branch, sku) = (NewId("p"), NewId("b"), NewId("s"));

        var result = await client.Batch()
            .CreateProduct(b => b.WithIvId(product).WithName("Tea", "شاي").WithPrice(3))
            .CreateBranch(b => b.WithId(branch).WithName("Souq", "سوق").AtLocation(24.7, 46.7))
            .CreateSku(b => b.ForProduct(product).InBranch(branch).WithIvId(sku).WithPrice(3))
            .WithTimeout(TimeSpan.FromSeconds(30)).ExecuteAsync();
        var stored = await client.GetUnderlyingClient().SkUs.GetByIvIdAsync(sku, branch);

        Assert.Equal((true, 3, 0, false), (result.Success, result.SuccessfulOperations, result.FailedOperations, result.WasCancelled));
        Assert.Contains(result.Results, r => r is BranchResponse { IvId: var id } && id == branch);
        // The SKU was created after its product and branch, so the server linked both.
        Assert.False(string.IsNullOrEmpty(stored.ProductId) || string.IsNullOrEmpty(stored.BranchId));
    }

    [Fact]
    public async Task Continue_on_error_runs_the_rest_and_stop_on_first_failure_does_not()
    {
        using var client = await server.ClientAsync();
        var branches = client.GetUnderlyingClient().Branches;
        var (product, kept, skipped) = (NewId("p"), NewId("b"), NewId("b"));
        // Each batch built here starts with a product that has no name, which the test expects the
        // server to refuse as invalid, then creates the given branch.
        BatchOperationBuilder Batch(string branch) => client.Batch()
            .CreateProduct(b => b.WithIvId(NewId("nameless")).WithPrice(3))
            .CreateBranch(b => b.WithId(branch).WithName("Souq", "سوق").AtLocation(24.7, 46.7));

        // Trace: the nameless product fails, the branch and the first Tea succeed, and the second
        // Tea reuses the same id and conflicts, giving 2 successes and 2 failures.
        var continued = await Batch(kept).CreateProduct(b => b.WithIvId(product).WithName("Tea", "شاي"))
            .CreateProduct(b => b.WithIvId(product).WithName("Tea", "شاي")).WithContinueOnError().ExecuteAsync();
        // Without continue-on-error the batch stops at the nameless product, so its branch is
        // never created and the lookup below finds nothing.
        var stopped = await Batch(skipped).ExecuteAsync();

        Assert.Equal((false, 2, 2), (continued.Success, continued.SuccessfulOperations, continued.FailedOperations));
        // Errors are sorted by type name, so the check does not depend on the order they were
        // recorded in.
        Assert.Equal(new[] { typeof(CalrezoConflictException), typeof(CalrezoValidationException) },
            continued.Errors.Select(e => e.Exception.GetType()).OrderBy(t => t.Name));
        Assert.Equal(kept, (await branches.GetByIvIdAsync(kept)).IvId);
        Assert.Equal((false, 0, 1, true), (stopped.Success, stopped.SuccessfulOperations, stopped.FailedOperations, stopped.StopOnFirstError));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => branches.GetByIvIdAsync(skipped));
    }

    [Fact]
    public async Task Timeout_covers_the_whole_batch_not_each_operation()
    {
        // A create (POST, then GET) takes 1.5 s: the first two fit in the 3.75 s batch, the third runs out of it.
        using var client = await CalrezoClient.Create(server.Configuration(),
            new HttpClient(new FaultHandler((_, _) => null, TimeSpan.FromSeconds(0.75)))).WithAuthenticationAsync(StandInFixture.Jwt());
        // Continue-on-error does not carry the batch past its deadline: the fourth create counts
        // neither as success nor failure, and the timed-out third is the only error.
        var builder = client.Batch().WithContinueOnError().WithTimeout(TimeSpan.FromSeconds(3.75));
        foreach (var name in new[] { "a", "b", "c", "d" })
            builder.CreateProduct(b => b.WithIvId(NewId(name)).WithName(name, name));

        var result = await builder.ExecuteAsync();

        Assert.Equal((false, 2, 1, true), (result.Success, result.SuccessfulOperations, result.FailedOperations, result.WasCancelled));
        Assert.IsType<TimeoutException>(Assert.Single(result.Errors).Exception);
    }
}
