/*
 * Runs the integration endpoints against the fixture's server for organization org-demo: listing,
 * reading one configuration, executing one integration, batching several, and rejecting blank
 * arguments. The execute test links its calls through shared server state. An offer created first
 * is picked up by offer-sync. A dry run leaves it unsynced, a real run marks it synced, and the
 * next run skips it.
 */
using BridaRio.Exceptions;
using BridaRio.Models;

namespace BridaRio.Tests;

/// <summary>The stand-in's integrations come from its calrezo-settings.json (organization org-demo).</summary>
[Collection("stand-in")]
public sealed class IntegrationTests(StandInFixture server)
{
    private const string Org = "org-demo";

    [Fact]
    public async Task List_gives_the_configured_integrations()
    {
        using var client = await server.ClientAsync();

        var list = await client.GetUnderlyingClient().Integrations.ListAsync();

        // The reported count has to match the number of items actually returned.
        Assert.Equal(list.Integrations.Count, list.Count);
        Assert.Contains(list.Integrations, i => i is { Slug: "catalog-sync", Type: "api", Enabled: true });
        Assert.Contains(list.Integrations, i => i is { Slug: "crm-export", Enabled: false });
    }

    [Fact]
    public async Task Config_is_read_for_a_known_slug_and_not_found_otherwise()
    {
        using var client = await server.ClientAsync();
        var integrations = client.GetUnderlyingClient().Integrations;

        var config = await integrations.GetConfigAsync(Org, "catalog-sync");

        Assert.Equal(("Catalog sync", "api", Org, "1.0.0"), (config.Name, config.Type, config.OrganizationId, config.Version));
        Assert.NotNull(config.ConfiguredAt);
        // An unknown slug and a known slug under another organization are both answered as not
        // found.
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => integrations.GetConfigAsync(Org, "no-such-slug"));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => integrations.GetConfigAsync("other-org", "catalog-sync"));
    }

    [Fact]
    public async Task Execute_syncs_changed_records_and_a_dry_run_changes_nothing()
    {
        using var client = await server.ClientAsync();
        var api = client.GetUnderlyingClient();
        // A freshly created offer is unsynced, so the next offer-sync run has to process it.
        var id = (await api.Offers.CreateAsync(new OfferRequest { Name = "To sync", OfferType = "manual" })).Data.Id;

        var dry = await api.Integrations.ExecuteAsync(Org, "offer-sync", new IntegrationExecuteRequest { DryRun = true });
        var afterDry = await api.Offers.GetByIdAsync(id);
        var run = await api.Integrations.ExecuteAsync(Org, "offer-sync");
        var again = await api.Integrations.ExecuteAsync(Org, "offer-sync");
        var synced = await api.Offers.GetByIdAsync(id);
        var summary = (await api.Integrations.ListAsync()).Integrations.Single(i => i.Slug == "offer-sync");

        Assert.True(dry.Success);
        // A dry run still reports the offer as processed but leaves Synced false, as the read
        // after it shows.
        Assert.Contains(id, dry.ProcessedIds);
        Assert.False(afterDry.Synced);
        Assert.True(run.Success);
        Assert.Contains(id, run.ProcessedIds);
        // The metric value is read through Convert.ToInt32 so that any boxed numeric type works.
        // It must equal the number of processed IDs.
        Assert.Equal(run.ProcessedIds.Count, Convert.ToInt32(run.Metrics["records_processed"]));
        // Once synced, the offer is no longer a changed record, so the second run skips it.
        Assert.DoesNotContain(id, again.ProcessedIds);
        // SyncedAt is the real run's ExecutedAt, while LastSync in the list follows the latest
        // run.
        Assert.Equal((true, run.ExecutedAt), (synced.Synced, synced.SyncedAt));
        Assert.Equal(again.ExecutedAt, summary.LastSync);
    }

    [Fact]
    public async Task Batch_runs_each_slug_and_reports_disabled_and_unknown_ones_as_failed()
    {
        using var client = await server.ClientAsync();

        var batch = await client.GetUnderlyingClient().Integrations.ExecuteBatchAsync(Org,
            new BatchExecuteRequest { Slugs = { "offer-sync", "crm-export", "no-such-slug" }, FullSync = true });

        // Only offer-sync succeeds: crm-export is disabled and no-such-slug is unknown, so two of
        // the three fail.
        Assert.Equal((3, 1, 2), (batch.TotalRequests, batch.Successful, batch.Failed));
        // Results keep the order of the requested slugs, which is why index 1 matches crm-export.
        Assert.Equal(new[] { true, false, false }, batch.Results.Select(r => r.Success));
        Assert.Contains("disabled", batch.Results[1].Error);
    }

    [Fact]
    public async Task Blank_organization_slug_or_batch_is_rejected_before_any_request()
    {
        using var client = await server.ClientAsync();
        var integrations = client.GetUnderlyingClient().Integrations;

        // A whitespace-only organization counts as blank, just like an empty one.
        await Assert.ThrowsAsync<ArgumentException>(() => integrations.GetConfigAsync(" ", "catalog-sync"));
        await Assert.ThrowsAsync<ArgumentException>(() => integrations.ExecuteAsync(Org, ""));
        await Assert.ThrowsAsync<ArgumentException>(() => integrations.ExecuteBatchAsync("", new BatchExecuteRequest()));
        // A null request is a separate case from a blank string and gets ArgumentNullException.
        await Assert.ThrowsAsync<ArgumentNullException>(() => integrations.ExecuteBatchAsync(Org, null!));
    }
}
