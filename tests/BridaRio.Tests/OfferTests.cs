/*
 * Tests drive the offers service of a client from the shared server fixture through create, read,
 * update, status change, delete, listing and bulk upsert, reading each result back. Each test
 * opens its own client and keys its data with fresh GUIDs or fixed names, so tests on the shared
 * server do not read each other's records. The tests also fix the error mapping: a missing record
 * raises CalrezoNotFoundException, bad fields raise CalrezoValidationException, a reused remote id
 * raises CalrezoConflictException and a blank id raises ArgumentException.
 */
using BridaRio.Exceptions;
using BridaRio.Models;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class OfferTests(StandInFixture server)
{
    /// <summary>
    /// A 32-character hex GUID with no dashes, used as an offer type or remote id that no other
    /// test shares.
    /// </summary>
    private static string Unique() => Guid.NewGuid().ToString("N");

    [Fact]
    public async Task Created_offer_reads_back_by_id()
    {
        using var client = await server.ClientAsync();
        var offers = client.GetUnderlyingClient().Offers;

        // Only name, type, discount and target are sent; the asserts below show what the server
        // fills in for the rest.
        var created = await offers.CreateAsync(new OfferRequest { Name = "Ten off", OfferType = "percentage", DiscountValue = 10, TargetIvId = "iv-1" });
        var offer = await offers.GetByIdAsync(created.Data.Id);

        Assert.True(created.Success);
        Assert.Equal(created.Data.Id, offer.Id);
        Assert.Equal(("Ten off", "percentage", 10d, "iv-1"), (offer.Name, offer.OfferType, offer.DiscountValue, offer.TargetIvId));
        // A new offer sent without a status starts as draft and inactive.
        Assert.Equal(("draft", false), (offer.Status, offer.IsActive));
        Assert.NotNull(offer.Created);
    }

    [Fact]
    public async Task Update_and_status_change_are_read_back()
    {
        using var client = await server.ClientAsync();
        var offers = client.GetUnderlyingClient().Offers;
        var id = (await offers.CreateAsync(new OfferRequest { Name = "Old", OfferType = "bundle" })).Data.Id;

        var updated = await offers.UpdateAsync(id, new OfferRequest { Name = "New", OfferType = "bundle", Priority = 3 });
        // Setting Status to active is read back with IsActive true, so the server moves the two
        // fields together.
        var status = await offers.UpdateStatusAsync(id, new OfferStatusUpdate { Status = "active" });
        var offer = await offers.GetByIdAsync(id);

        Assert.Equal((id, id), (updated.Data.Id, status.Data.Id));
        Assert.Equal(("New", 3, "active", true), (offer.Name, offer.Priority, offer.Status, offer.IsActive));
    }

    [Fact]
    public async Task Deleted_offer_is_gone_and_a_second_delete_is_not_found()
    {
        using var client = await server.ClientAsync();
        var offers = client.GetUnderlyingClient().Offers;
        var id = (await offers.CreateAsync(new OfferRequest { Name = "Gone", OfferType = "manual" })).Data.Id;

        await offers.DeleteAsync(id);

        var error = await Assert.ThrowsAsync<CalrezoNotFoundException>(() => offers.GetByIdAsync(id));
        // The message starts with the not-found text and then a Request ID line, so only its start
        // is compared.
        Assert.StartsWith($"Offer '{id}' not found" + Environment.NewLine + "Request ID: ", error.Message);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => offers.DeleteAsync(id));
        // A status change on a deleted offer takes the same not-found path, even when only
        // IsActive is sent.
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => offers.UpdateStatusAsync(id, new OfferStatusUpdate { IsActive = true }));
    }

    [Fact]
    public async Task List_filters_sorts_and_pages_on_the_server()
    {
        using var client = await server.ClientAsync();
        var offers = client.GetUnderlyingClient().Offers;
        // A per-test offer type keeps these four offers apart from every other offer on the
        // server.
        var type = Unique();
        foreach (var name in new[] { "b", "c", "a" })
            await offers.CreateAsync(new OfferRequest { Name = name, OfferType = type });
        // This active offer exists only to be left out by the IsActive = false filter below.
        await offers.CreateAsync(new OfferRequest { Name = "z", OfferType = type, Status = "active" });

        // The three draft names sorted by -name run c, b, a; with Limit 2, page one holds c and b,
        // so TotalItems 3 gives TotalPages 2.
        var first = await offers.ListAsync(new OfferListQuery { OfferType = type, IsActive = false, Sort = "-name", Limit = 2 });
        // Page 2 holds only a, with HasPrev true and HasNext false.
        var last = await offers.ListAsync(new OfferListQuery { OfferType = type, IsActive = false, Sort = "-name", Limit = 2, Page = 2 });

        Assert.Equal(new[] { "c", "b" }, first.Offers.Select(o => o.Name));
        Assert.Equal((3, 2, true, false), (first.Pagination.TotalItems, first.Pagination.TotalPages, first.Pagination.HasNext, first.Pagination.HasPrev));
        Assert.Equal(new[] { "a" }, last.Offers.Select(o => o.Name));
        Assert.Equal((false, true), (last.Pagination.HasNext, last.Pagination.HasPrev));
    }

    [Fact]
    public async Task Bulk_upsert_creates_updates_by_remote_id_and_reports_failed_items()
    {
        using var client = await server.ClientAsync();
        var offers = client.GetUnderlyingClient().Offers;
        var remote = Unique();
        var existing = (await offers.CreateAsync(new OfferRequest { Name = "Before", OfferType = "flash_sale", RemoteOfferId = remote })).Data.Id;

        // Item 1 has an empty name and fails; items 0 and 2 succeed, and the last one matches the
        // existing offer by RemoteOfferId.
        var answer = await offers.BulkUpsertAsync(new OfferBulkRequest
        {
            Offers =
            {
                new OfferRequest { Name = "Fresh", OfferType = "flash_sale" },
                new OfferRequest { Name = "", OfferType = "flash_sale" },
                new OfferRequest { Name = "After", OfferType = "flash_sale", RemoteOfferId = remote }
            }
        });

        Assert.Equal((2, 1), (answer.Data.Processed, answer.Data.Failed));
        // OfferIds lists only the items that succeeded, in input order: index 0 is the new Fresh
        // offer and index 1 is the updated offer, although that item was input 2.
        Assert.Equal(existing, answer.Data.OfferIds[1]);
        Assert.Equal("Fresh", (await offers.GetByIdAsync(answer.Data.OfferIds[0])).Name);
        Assert.Equal("After", (await offers.GetByIdAsync(existing)).Name);
        var failed = Assert.Single(answer.Data.Errors);
        // Error indexes refer to the position in the input list, unlike the indexes of OfferIds.
        Assert.Equal(1, failed.Index);
        Assert.Contains("name", failed.Error);
    }

    [Fact]
    public async Task Create_rejects_missing_fields_and_a_taken_remote_id()
    {
        using var client = await server.ClientAsync();
        var offers = client.GetUnderlyingClient().Offers;
        var remote = Unique();
        await offers.CreateAsync(new OfferRequest { Name = "First", OfferType = "manual", RemoteOfferId = remote });

        // An empty request reports name and then offer_type, in that order.
        var invalid = await Assert.ThrowsAsync<CalrezoValidationException>(() => offers.CreateAsync(new OfferRequest()));
        // The remote id already taken by First makes this second create a conflict.
        await Assert.ThrowsAsync<CalrezoConflictException>(() =>
            offers.CreateAsync(new OfferRequest { Name = "Second", OfferType = "manual", RemoteOfferId = remote }));

        Assert.Equal(new[] { "name", "offer_type" }, invalid.ValidationErrors.Select(e => e.Field));
    }

    [Fact]
    public async Task Blank_id_is_rejected_before_any_request()
    {
        using var client = await server.ClientAsync();
        var offers = client.GetUnderlyingClient().Offers;

        // Whitespace, empty and null ids are all refused with ArgumentException, which arrives
        // through the awaited task.
        await Assert.ThrowsAsync<ArgumentException>(() => offers.GetByIdAsync(" "));
        await Assert.ThrowsAsync<ArgumentException>(() => offers.UpdateAsync("", new OfferRequest { Name = "n", OfferType = "t" }));
        await Assert.ThrowsAsync<ArgumentException>(() => offers.UpdateStatusAsync(null!, new OfferStatusUpdate()));
        await Assert.ThrowsAsync<ArgumentException>(() => offers.DeleteAsync(" "));
    }
}
