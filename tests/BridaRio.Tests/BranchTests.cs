using BridaRio.Client;
using BridaRio.Exceptions;
using BridaRio.Models;
using BridaRio.Services;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class BranchTests(StandInFixture server)
{
    /// <summary>
    /// The string "br-" plus the first 12 hex digits of a GUID, 15 characters in all, well inside
    /// the 100-character id limit that a later test expects to be enforced.
    /// </summary>
    private static string NewId() => "br-" + Guid.NewGuid().ToString("N")[..12];

    /// <summary>
    /// A zero-filled upload of size bytes. The name argument, not this helper's name, decides the
    /// file type, so ".jpg", ".webp" and ".gif" names pass through it too, while "notes.txt" is
    /// expected to be refused.
    /// </summary>
    private static FileUpload Png(string name, int size) => FileUpload.FromBytes(new byte[size], name);

    /// <summary>
    /// A request with just the fields a create needs. Callers set anything more (status, email,
    /// images) on the result, which is disposable, and they dispose it.
    /// </summary>
    private static BranchMultipartRequest Request(string ivId, double lat = 24.7, double lon = 46.7) => new()
    {
        IvId = ivId, NameEn = "Branch " + ivId, NameAr = "فرع", Location = new Location { Lat = lat, Lon = lon }
    };

    private static async Task Add(IBranchService branches, string ivId, double lat = 24.7, BranchStatus? status = null)
    {
        // A negative latitude also moves the longitude to 170, so the query test's southern
        // branches sit far from the 46.7 longitude every other branch uses.
        using var request = Request(ivId, lat, lat < 0 ? 170 : 46.7);
        // Null leaves the status to the server, which the service test expects to report as "New".
        request.Status = status;
        await branches.CreateWithImagesAsync(request);
    }

    [Fact]
    public async Task Fluent_create_sends_fields_hours_and_images_as_multipart()
    {
        using var client = await server.ClientAsync();
        var ivId = NewId();

        using var builder = client.Branches().Create()
            .WithId(ivId).WithName("Olaya", "العليا").AtLocation(24.69, 46.68)
            .WithEmail("olaya@example.com").WithStatus(BranchStatus.Published).AsActive()
            .WithWorkingHours(w => w.Monday("09:00", "17:00").ClosedOn(DayOfWeek.Friday))
            .WithMapsIds("g-1", "a-1")
            .WithImageFiles(Png("hero.png", 4), Png("banner.jpg", 5))
            .WithImageBytes(null, null, Tuple.Create(new byte[6], "p1.png"), Tuple.Create(new byte[7], "p2.png"));
        var branch = await builder.ExecuteAsync();

        Assert.Equal(ivId, branch.IvId);
        Assert.False(string.IsNullOrEmpty(branch.Id));
        Assert.Equal(("Olaya", "العليا", 24.69, 46.68), (branch.NameEn, branch.NameAr, branch.Location.Lat, branch.Location.Lon));
        Assert.Equal(("olaya@example.com", "Published", true, "g-1", "a-1"),
            (branch.Email, branch.Status, branch.Active, branch.GoogleMapsId, branch.AppleMapsId));
        Assert.Equal(("09:00", "17:00"), (branch.WorkingHours.Monday.Open, branch.WorkingHours.Monday.Close));
        Assert.True(branch.WorkingHours.Friday.Closed);
        // The expected URL ending carries both the file name and its byte count, which is how
        // these checks tell the images apart.
        Assert.EndsWith("/hero.png?size=4", branch.HeroImage);
        Assert.EndsWith("/banner.jpg?size=5", branch.BannerImage);
        Assert.Collection(branch.Photos, p => Assert.EndsWith("/p1.png?size=6", p), p => Assert.EndsWith("/p2.png?size=7", p));
        Assert.NotEqual(default, branch.Created);
    }

    [Fact]
    public async Task Service_creates_with_and_without_images_gets_and_deletes()
    {
        using var client = await server.ClientAsync();
        var branches = client.GetUnderlyingClient().Branches;
        var plain = NewId();
        var pictured = NewId();

        // Active is false and no status is given; the read-back below expects Active false and the
        // default status "New".
        var created = await branches.CreateAsync(new BranchRequest
        {
            IvId = plain, NameEn = "Plain", NameAr = "عادي", Location = new Location { Lat = 21.5, Lon = 39.2 }, Active = false
        });
        using var request = Request(pictured);
        request.HeroImage = Png("h.webp", 3);
        var withImages = await branches.CreateWithImagesAsync(request);
        var read = await branches.GetByIvIdAsync(plain);

        Assert.Equal((plain, "Plain", false, "New"), (created.IvId, read.NameEn, read.Active, read.Status));
        Assert.EndsWith("/h.webp?size=3", withImages.HeroImage);
        // One branch is deleted through the fluent builder and one through the service. Afterwards
        // a read of the first and a second delete of the other both expect not-found.
        await client.Branches().Delete(plain).ExecuteAsync();
        await branches.DeleteAsync(pictured);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => branches.GetByIvIdAsync(plain));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => branches.DeleteAsync(pictured));
    }

    [Fact]
    public async Task Ten_creates_at_once_all_finish()
    {
        using var client = await server.ClientAsync();
        var ids = Enumerable.Range(0, 10).Select(_ => NewId()).ToList();

        // The ten creates run concurrently. Task.WhenAll returns results in its input order, so
        // the ids can be compared in order, and WaitAsync fails the test after 30 s instead of
        // letting it hang.
        var created = await Task.WhenAll(ids.Select(id => client.GetUnderlyingClient().Branches.CreateAsync(new BranchRequest
        {
            IvId = id, NameEn = "Rush", NameAr = "زحمة", Location = new Location { Lat = 24.7, Lon = 46.7 }
        }))).WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(ids, created.Select(b => b.IvId));
    }

    [Fact]
    public async Task Create_with_images_logs_their_size_when_a_logger_is_set()
    {
        // The 3072 bytes are expected in the log as "3KB", that is 3072 / 1024, on a line that
        // starts with the branch's id.
        var logger = new ListLogger();
        using var client = await server.ClientAsync(logger);
        var ivId = NewId();

        using var builder = client.Branches().Create().WithId(ivId).WithName("Lit", "مضاء").AtLocation(24.7, 46.7)
            .WithImageFiles(Png("hero.png", 3072));
        var branch = await builder.ExecuteAsync();

        Assert.EndsWith("/hero.png?size=3072", branch.HeroImage);
        Assert.Contains(logger.Lines, l => l.StartsWith($"Successfully created branch {ivId}") && l.EndsWith("Images: 1, Size: 3KB"));
    }

    [Fact]
    public void List_requests_equal_within_the_radius_tolerance_hash_alike()
    {
        // The values 10.0 and 10.0005 differ by 0.0005 km, which is expected to fall inside the
        // equality tolerance. The set keeps one entry only if Equals and GetHashCode both treat
        // the two as equal.
        var set = new HashSet<BranchListRequest> { new() { RadiusKm = 10.0 }, new() { RadiusKm = 10.0005 } };

        Assert.Single(set);
    }

    [Fact]
    public void Request_builder_reports_each_error_once_and_forgets_fixed_ones()
    {
        // Monday has an opening time but no closing time, so Build throws; the message is expected
        // to hold that error exactly once.
        var builder = new BranchRequestBuilder<BranchRequest>().WithIvId("b1").WithNameEn("One").WithNameAr("واحد")
            .WithLocation(1, 1).WithWorkingHours(new WorkingHours { Monday = new DaySchedule { Open = "09:00" } });

        var error = Assert.Throws<CalrezoValidationException>(() => builder.Build());
        // Replacing the hours fixes the error, and the next Build is expected to succeed without
        // carrying the earlier error along.
        builder.WithWorkingHours(new WorkingHours { Monday = new DaySchedule { Open = "09:00", Close = "17:00" } });

        Assert.Equal("Branch request validation failed: Monday must have both open and close times if not closed", error.Message);
        Assert.Equal("17:00", builder.Build().WorkingHours.Monday.Close);
    }

    [Fact]
    public async Task Fluent_update_keeps_current_fields_and_replaces_images()
    {
        using var client = await server.ClientAsync();
        var branches = client.GetUnderlyingClient().Branches;
        var ivId = NewId();
        // The request is disposed right after the create, before the update below runs.
        using (var request = Request(ivId))
        {
            request.Email = "old@example.com";
            request.Photos = [Png("a.png", 2), Png("b.png", 2)];
            await branches.CreateWithImagesAsync(request);
        }

        // Update fetches the current branch by default, so fields not set here (email, latitude)
        // are expected to survive. UpdatePhotos replaces the two existing photos with its one.
        using var update = client.Branches().Update(ivId)
            .WithName("Renamed", "جديد").WithStatus(BranchStatus.Verifying)
            .UpdateHeroImage(Png("new.png", 9)).UpdatePhotos(Png("c.png", 8));
        var branch = await update.ExecuteAsync();

        Assert.Equal(("Renamed", "Verifying", "old@example.com", 24.7), (branch.NameEn, branch.Status, branch.Email, branch.Location.Lat));
        Assert.EndsWith("/new.png?size=9", branch.HeroImage);
        Assert.EndsWith("/c.png?size=8", Assert.Single(branch.Photos));
    }

    [Fact]
    public async Task Update_without_fetching_needs_every_field_and_unknown_branches_are_not_found()
    {
        using var client = await server.ClientAsync();
        var branches = client.GetUnderlyingClient().Branches;
        var ivId = NewId();
        await Add(branches, ivId);

        // Without fetching, nothing current is merged in, so the names and the location must all
        // be given; this update has them and succeeds.
        using var complete = client.Branches().Update(ivId).WithoutFetchingCurrent()
            .WithName("Blind", "أعمى").AtLocation(1, 2).UpdateBannerImage(Png("b.gif", 3));
        var branch = await complete.ExecuteAsync();
        // An image alone is refused for lack of the English name, and the fluent builder wraps
        // that validation error in CalrezoOperationException.
        using var imageOnly = client.Branches().Update(ivId).WithoutFetchingCurrent().UpdateBannerImage(Png("c.gif", 3));
        var refused = await Assert.ThrowsAsync<CalrezoOperationException>(() => imageOnly.ExecuteAsync());
        // With only an email, both name errors are expected, in the order name_en then name_ar.
        var blank = await Assert.ThrowsAsync<CalrezoOperationException>(() =>
            client.Branches().Update(ivId).WithoutFetchingCurrent().WithEmail("x@example.com").ExecuteAsync());
        // With fetching on, an unknown id fails at the fetch and arrives as the inner not-found
        // exception; the service call below throws not-found directly.
        var unknown = await Assert.ThrowsAsync<CalrezoOperationException>(() =>
            client.Branches().Update(NewId()).WithName("n1", "n2").ExecuteAsync());

        Assert.Equal(("Blind", 2.0), (branch.NameEn, branch.Location.Lon));
        Assert.EndsWith("/b.gif?size=3", branch.BannerImage);
        Assert.Contains("English name is required", Assert.IsType<CalrezoValidationException>(refused.InnerException).Message);
        Assert.Equal(["name_en", "name_ar"],
            Assert.IsType<CalrezoValidationException>(blank.InnerException).ValidationErrors.Select(e => e.Field));
        Assert.IsType<CalrezoNotFoundException>(unknown.InnerException);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => branches.UpdateAsync(NewId(), new BranchRequest
        {
            NameEn = "n1", NameAr = "n2", Location = new Location { Lat = 1, Lon = 1 }
        }));
    }

    [Fact]
    public async Task Service_update_without_images_changes_the_branch()
    {
        using var client = await server.ClientAsync();
        var branches = client.GetUnderlyingClient().Branches;
        var ivId = NewId();
        await Add(branches, ivId);

        var updated = await branches.UpdateAsync(ivId, new BranchRequest
        {
            NameEn = "Moved", NameAr = "نقل", Location = new Location { Lat = 10, Lon = 20 },
            WorkingHours = new WorkingHours { Sunday = new DaySchedule { Open = "08:00", Close = "12:00" } }
        });

        Assert.Equal(("Moved", 10.0, "08:00"), (updated.NameEn, updated.Location.Lat, updated.WorkingHours.Sunday.Open));
    }

    [Fact]
    public async Task Query_filters_pages_and_orders_by_distance()
    {
        using var client = await server.ClientAsync();
        var branches = client.GetUnderlyingClient().Branches;
        var tag = NewId();
        // Far from every other test's branches: b is ~11 km from a, c ~56 km from a.
        foreach (var (suffix, lat) in new[] { ("a", -40.0), ("b", -40.1), ("c", -40.5) })
            await Add(branches, $"{tag}-{suffix}", lat, BranchStatus.Pending);

        // All three branches are Pending and, as Add creates them, active. Sorted by English name
        // ("Branch {tag}-a" to "-c") with two per page, page 2 holds only c: 3 items over 2 pages,
        // with no next page.
        var page2 = await client.Branches().Query().SearchFor(tag).ActiveOnly().WithStatus(BranchStatus.Pending)
            .OrderBy("name_en").Page(2).Take(2).ExecuteAsync();
        // A 20 km radius around a takes a (0 km) and b (about 11 km) but not c (about 56 km).
        var near = await client.Branches().Query().NearLocation(-40.0, 170, 20).ExecuteAsync();
        // Around c with a 60 km radius, b is about 44 km away and a about 56 km, so the expected
        // order by distance is c, b, a.
        var nearby = await client.Branches().FindNearby(-40.5, 170).WithinRadius(60).ExecuteAsync();
        // A leading minus sorts by English name descending, giving c, b, a.
        var listed = await branches.ListAsync(new BranchListRequest { Search = tag, Sort = "-name_en" });
        // No tagged branch is Published, so the status filter leaves none.
        var published = await branches.ListAsync(new BranchListRequest { Search = tag, Status = BranchStatus.Published });

        Assert.Equal($"{tag}-c", Assert.Single(page2.Branches).IvId);
        Assert.Equal((2, 2, 3, false), (page2.Pagination.Page, page2.Pagination.TotalPages, page2.Pagination.TotalItems, page2.Pagination.HasNext));
        Assert.Equal([$"{tag}-a", $"{tag}-b"], near.Branches.Select(b => b.IvId));
        Assert.Equal([$"{tag}-c", $"{tag}-b", $"{tag}-a"], nearby.Select(b => b.IvId));
        Assert.Equal([$"{tag}-c", $"{tag}-b", $"{tag}-a"], listed.Branches.Select(b => b.IvId));
        Assert.Empty(published.Branches);
    }

    [Fact]
    public async Task Stream_and_list_all_page_to_the_end()
    {
        using var client = await server.ClientAsync();
        var branches = client.GetUnderlyingClient().Branches;
        var tag = NewId();
        // Creates five tagged branches and one with an untagged id that the search must skip. The
        // names "Branch {tag}-0" to "-4" sort in index order.
        for (var i = 0; i < 6; i++)
            await Add(branches, i < 5 ? $"{tag}-{i}" : NewId());

        // With Limit 2, ListAllAsync has to follow three pages (2, 2, 1) to return all five.
        var all = await branches.ListAllAsync(new BranchListRequest { Search = tag, Limit = 2, Sort = "name_en" });
        var streamed = client.Branches().Stream().WithQuery(q => q.SearchFor(tag).Take(2)).StreamAsync().ToList();
        // This overload edits a BranchListRequest directly instead of going through the query
        // builder, and it must still reach all five.
        var requested = client.Branches().Stream().WithQuery((BranchListRequest r) => r.Search = tag).StreamAsync().ToList();
        var processed = await client.Branches().Stream().WithQuery(q => q.SearchFor(tag).Take(2))
            .Process(_ => Task.CompletedTask).ProcessAllAsync();

        Assert.Equal(Enumerable.Range(0, 5).Select(i => $"{tag}-{i}"), all.Select(b => b.IvId));
        Assert.Equal(5, streamed.Count);
        Assert.Equal(5, requested.Count);
        Assert.Equal((5, 0), (processed.SuccessfulItems.Count, processed.ErrorCount));
    }

    [Fact]
    public async Task Stream_builders_record_an_item_past_its_processing_timeout_as_a_timeout_error()
    {
        using var client = await server.ClientAsync();
        var api = client.GetUnderlyingClient();
        var tag = NewId();
        await Add(api.Branches, tag + "-slow");
        await Add(api.Branches, tag + "-fast");
        await api.Products.CreateAsync(new ProductRequest(tag) { NameEn = "Milk", NameAr = "حليب", CategoryId = tag });
        await api.Customers.CreateAsync(new CustomerRequest("Bo", "Ray" + tag) { Email = tag + "@example.com", Phone = "5551234567" });
        // Slow callbacks wait 1500 ms against a 100 ms limit, so each is expected to record one
        // TimeoutException while the fast branch succeeds. The products and customers streams each
        // hold one tagged item.
        var limit = TimeSpan.FromMilliseconds(100);

        var branches = await client.Branches().Stream().WithQuery(q => q.SearchFor(tag)).WithProcessingTimeout(limit)
            .Process(b => b.IvId.EndsWith("slow") ? Task.Delay(1500) : Task.CompletedTask).ProcessAllAsync();
        var products = await client.Products().Stream().InCategory(tag).WithProcessingTimeout(limit).Process(_ => Task.Delay(1500)).ProcessAllAsync();
        var customers = await client.Customers().Stream().SearchFor(tag).WithProcessingTimeout(limit).Process(_ => Task.Delay(1500)).ProcessAllAsync();

        Assert.Equal(tag + "-fast", Assert.Single(branches.SuccessfulItems).IvId);
        Assert.All(new[] { Assert.Single(branches.Errors).Exception, Assert.Single(products.Errors).Exception, Assert.Single(customers.Errors).Exception },
            e => Assert.IsType<TimeoutException>(e));
    }

    [Fact]
    public async Task Cancelled_stream_builders_return_after_the_items_they_started_are_recorded()
    {
        using var client = await server.ClientAsync();
        var api = client.GetUnderlyingClient();
        var tag = NewId();
        await Add(api.Branches, tag);
        await api.Products.CreateAsync(new ProductRequest(tag) { NameEn = "Milk", NameAr = "حليب", CategoryId = tag });
        await api.Customers.CreateAsync(new CustomerRequest("Bo", "Ray" + tag) { Email = tag + "@example.com", Phone = "5551234567" });
        static (int, int, bool) Counts<T>(StreamProcessingResult<T> r) => (r.ProcessedCount, r.ErrorCount, r.WasCancelled);
        // Once the item runs, the caller adds a slow callback to its token and cancels it.
        static Task CancelWhileRunning(CancellationTokenSource cts)
        {
            // Cancel runs the token's registered callbacks on the thread that calls it, so this
            // sleep holds the Task.Run thread for 300 ms during cancellation. The 3 s delay
            // returned here ignores the token.
            cts.Token.Register(() => Thread.Sleep(300));
            _ = Task.Run(cts.Cancel);
            return Task.Delay(3000);
        }
        using CancellationTokenSource b = new(), p = new(), c = new();

        var branches = Counts(await client.Branches().Stream().WithQuery(q => q.SearchFor(tag)).Process(_ => CancelWhileRunning(b)).ProcessAllAsync(b.Token));
        var products = Counts(await client.Products().Stream().InCategory(tag).Process(_ => CancelWhileRunning(p)).ProcessAllAsync(p.Token));
        var customers = Counts(await client.Customers().Stream().SearchFor(tag).Process(_ => CancelWhileRunning(c)).ProcessAllAsync(c.Token));

        // Each builder is expected to count its one started item, as an error, and to report that
        // it was cancelled.
        Assert.Equal(new[] { (1, 1, true), (1, 1, true), (1, 1, true) }, new[] { branches, products, customers });
    }

    [Fact]
    public async Task Create_checks_before_sending_and_reads_server_refusals()
    {
        using var client = await server.ClientAsync();
        var branches = client.GetUnderlyingClient().Branches;
        var ivId = NewId();
        await Add(branches, ivId);

        // When the same ivId is created again, the service throws the conflict itself and the
        // fluent create wraps it.
        using var again = Request(ivId);
        await Assert.ThrowsAsync<CalrezoConflictException>(() => branches.CreateWithImagesAsync(again));
        var duplicate = await Assert.ThrowsAsync<CalrezoOperationException>(() =>
            client.Branches().Create().WithId(ivId).WithName("x1", "x2").AtLocation(1, 1).ExecuteAsync());
        Assert.IsType<CalrezoConflictException>(duplicate.InnerException);
        var missing = await Assert.ThrowsAsync<CalrezoValidationException>(() => branches.CreateAsync(new BranchRequest
        {
            IvId = NewId(), NameEn = "Only English", Location = new Location { Lat = 1, Lon = 1 }
        }));
        // Only the Arabic name is missing, so exactly one field error is expected.
        Assert.Equal("name_ar", Assert.Single(missing.ValidationErrors).Field);

        // Refused on the client: coordinates, photo count, paging, id length.
        var offMap = Request(NewId(), lat: 91);
        await Assert.ThrowsAsync<CalrezoValidationException>(() => branches.CreateWithImagesAsync(offMap));
        var crowded = Request(NewId());
        // The 21 photos are one above the count the client is expected to allow.
        crowded.Photos = Enumerable.Range(0, 21).Select(i => Png($"p{i}.png", 1)).ToList();
        await Assert.ThrowsAsync<CalrezoValidationException>(() => branches.CreateWithImagesAsync(crowded));
        await Assert.ThrowsAsync<CalrezoValidationException>(() => branches.ListAsync(new BranchListRequest { Limit = 101 }));
        // The 101-character id is one over the length the client accepts.
        await Assert.ThrowsAsync<ArgumentException>(() => branches.GetByIvIdAsync(new string('x', 101)));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => branches.FindNearbyAsync(91, 0));
        var outOfRange = await Assert.ThrowsAsync<CalrezoOperationException>(() =>
            client.Branches().Create().WithId(offMap.IvId).WithName("x1", "x2").AtLocation(10, 181).ExecuteAsync());
        Assert.IsType<CalrezoValidationException>(outOfRange.InnerException);
        var twice = await Assert.ThrowsAsync<CalrezoOperationException>(() =>
            client.Branches().Create().WithId(offMap.IvId).WithName("x1", "x2").AtLocation(91, 0).AtLocation(-91, 0).ExecuteAsync());
        Assert.Equal(2, Assert.IsType<CalrezoValidationException>(twice.InnerException).GetFieldErrors("latitude").Count);
        // None of the refused creates reached the server, so offMap's id was never stored.
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => branches.GetByIvIdAsync(offMap.IvId));
    }

    [Fact]
    public async Task Fluent_create_accepts_a_branch_on_the_equator()
    {
        using var client = await server.ClientAsync();

        // A latitude of 0 is a valid value and must not be mistaken for a missing one.
        var branch = await client.Branches().Create().WithId(NewId()).WithName("Quito", "كيتو").AtLocation(0, -78.5).ExecuteAsync();

        Assert.Equal((0.0, -78.5), (branch.Location.Lat, branch.Location.Lon));
    }

    [Fact]
    public void Builders_refuse_bad_times_images_and_limits_at_once()
    {
        // There is no authentication here: every check below throws from the builder call itself,
        // before any request is sent.
        using var client = CalrezoClient.Create(server.Configuration());
        var branches = client.Branches();
        using var create = branches.Create();

        // An opening time of "24:00" is refused. A file of 10 MiB plus one byte, a .txt name, an
        // empty photo list, Take(0), radius 0 and a negative radius are refused the same way.
        Assert.Throws<ArgumentException>(() => create.WithWorkingHours(w => w.Monday("24:00", "17:00")));
        Assert.Throws<ArgumentException>(() => create.WithImageFiles(Png("big.png", 10 * 1024 * 1024 + 1)));
        Assert.Throws<ArgumentException>(() => create.WithImageFiles(Png("notes.txt", 1)));
        Assert.Throws<ArgumentException>(() => branches.Update("x").UpdatePhotos());
        Assert.Throws<ArgumentOutOfRangeException>(() => branches.Query().Take(0));
        Assert.Throws<ArgumentOutOfRangeException>(() => branches.Query().NearLocation(10, 10, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => branches.FindNearby(10, 10).WithinRadius(-1));
    }
}
