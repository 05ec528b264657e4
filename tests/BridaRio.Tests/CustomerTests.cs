/*
 * Exercises ICustomerService and the fluent builders from client.Customers() against the shared
 * server: create, update, delete, list, query, search, lookup, streaming, addresses and groups.
 * Each test opens its own client from the fixture and tags last names and emails with a random
 * Tag, so searches by that tag see only the test's own customers. Assertions cover client-side
 * normalisation of names, emails, phones and gender, client-side validation that throws before any
 * request, paging to the last page, and the typed exceptions server refusals become. The last test
 * only deserializes JSON through CalrezoJsonContext.
 */
using BridaRio.Client;
using BridaRio.Exceptions;
using BridaRio.Models;
using BridaRio.Services;
using BridaRio.Serialization;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class CustomerTests(StandInFixture server)
{
    /// <summary>
    /// The first 10 hex digits of a hyphen-free Guid, used to make names and emails unique per
    /// test.
    /// </summary>
    private static string Tag() => Guid.NewGuid().ToString("N").Substring(0, 10);

    /// <summary>
    /// The email is built from the lower-cased first name plus the tag, so two calls with the same
    /// tag and first name reuse an email, which the conflict test relies on.
    /// </summary>
    private static Task<Customer> CreateAsync(ICustomerService service, string tag, string first = "Bo", string type = "individual", List<string>? groups = null) =>
        service.CreateAsync(new CustomerRequest(first, "Ray" + tag)
        {
            Email = $"{first.ToLowerInvariant()}{tag}@example.com",
            Phone = "5551234567",
            Type = type,
            GroupIds = groups ?? new List<string>()
        });

    [Fact]
    public async Task Customer_is_created_by_builder_and_service_and_read_back()
    {
        using var client = await server.ClientAsync();
        var service = client.GetUnderlyingClient().Customers;
        var tag = Tag();

        // The builder gets padded, mixed-case input; the assert expects "Ann" trimmed, the email
        // trimmed and lower-cased, the phone reduced to the digits "5551234567", the gender
        // lower-cased, and AsVip to set type "vip".
        var built = await client.Customers().Create().WithName(" Ann ", "Lee" + tag).WithEmail($" Ann{tag}@Example.com")
            .WithPhone("555 123 4567").WithBirthdate("1990-01-02").WithGender("Female").AsVip().AsActive().ExecuteAsync();
        var read = await service.GetByIdAsync(built.Id);
        var made = await CreateAsync(service, tag, type: "corporate");

        Assert.True(Guid.TryParse(built.Id, out _));
        Assert.Equal(("Ann", $"ann{tag}@example.com", "5551234567", "1990-01-02", "female", "vip", "active"),
            (read.FirstName, read.Email, read.Phone, read.Birthdate, read.Gender, read.Type, read.Status));
        Assert.Equal(("corporate", "active"), (made.Type, made.Status));
    }

    [Fact]
    public async Task Update_builder_keeps_unset_fields_and_service_replaces_them()
    {
        using var client = await server.ClientAsync();
        var service = client.GetUnderlyingClient().Customers;
        var tag = Tag();
        var customer = await client.Customers().Create().WithName("Cy", "Q" + tag).WithEmail($"cy{tag}@example.com")
            .WithPhone("5551234567").WithBirthdate("1980-05-06").WithGender("male").ExecuteAsync();

        // The update builder sends only the fields it was given, so the birthdate and gender from
        // creation survive, while Deactivate sets status to "inactive".
        var updated = await client.Customers().Update(customer.Id).WithName("Cyd", "Q" + tag).Deactivate().ExecuteAsync();
        // Passing null clears birthdate and gender, which read back as empty strings while the
        // first name stays.
        var cleared = await client.Customers().Update(customer.Id).WithBirthdate(null!).WithGender(null).ExecuteAsync();
        // The service update takes a full request, replacing the phone and status; the re-read
        // below shows the change was stored.
        var replaced = await service.UpdateAsync(customer.Id,
            new CustomerRequest("Cyd", "Q" + tag) { Email = customer.Email, Phone = "5559998888", Status = "pending" });

        Assert.Equal(("Cyd", "inactive", "1980-05-06", "male"), (updated.FirstName, updated.Status, updated.Birthdate, updated.Gender));
        Assert.Equal(("", "", "Cyd"), (cleared.Birthdate, cleared.Gender, cleared.FirstName));
        Assert.Equal(("5559998888", "pending"), (replaced.Phone, replaced.Status));
        Assert.Equal("pending", (await service.GetByIdAsync(customer.Id)).Status);
    }

    [Fact]
    public async Task Deleted_customer_is_gone_and_a_second_delete_is_not_found()
    {
        using var client = await server.ClientAsync();
        var service = client.GetUnderlyingClient().Customers;
        var customer = await CreateAsync(service, Tag());

        // After deleting, both a read and a second delete map to CalrezoNotFoundException.
        Assert.True(await client.Customers().Delete(customer.Id).ExecuteAsync());
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => service.GetByIdAsync(customer.Id));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => client.Customers().Delete(customer.Id).ExecuteAsync());
    }

    [Fact]
    public async Task Query_and_list_filter_on_the_server_and_page_to_the_end()
    {
        using var client = await server.ClientAsync();
        var service = client.GetUnderlyingClient().Customers;
        var tag = Tag();
        foreach (var first in new[] { "Al", "Di", "Ed" })
            await CreateAsync(service, tag, first, first == "Ed" ? "vip" : "individual");

        // All three customers are active by default, so with Take(2) page 1 has 2 of a total of 3
        // and has_next true, and page 2 holds the remaining one.
        var first2 = await client.Customers().Query().SearchFor(tag).ActiveOnly().Take(2).ExecuteAsync();
        var last = await client.Customers().Query().SearchFor(tag).Take(2).Page(2).ExecuteAsync();
        // Only Ed was created with type "vip".
        var vips = await service.ListAsync(new CustomerListRequest { Search = tag, Type = "vip" });

        Assert.Equal((2, 3, true), (first2.Count, first2.TotalCount, first2.HasNext));
        Assert.Equal((1, false), (last.Count, last.HasNext));
        Assert.Equal("Ed", Assert.Single(vips.Data).FirstName);
    }

    [Fact]
    public async Task Search_filters_on_query_names_statuses_and_creation_time()
    {
        using var client = await server.ClientAsync();
        var service = client.GetUnderlyingClient().Customers;
        var tag = Tag();
        var al = await CreateAsync(service, tag, "Al");
        await CreateAsync(service, tag, "Di");
        await service.UpdateAsync(al.Id, new CustomerRequest("Al", al.LastName) { Email = al.Email, Phone = al.Phone, Status = "pending" });

        // Only Al was set to pending, and the window of five minutes either side of now contains
        // every customer made here.
        var pending = await client.Customers().Search().WithQuery(tag).WithStatuses("pending", "banned")
            .CreatedBetween(DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5)).ExecuteAsync();
        // "di" matches "Di", so the first name filter is expected to ignore case.
        var byName = await service.SearchAsync(new CustomerSearchRequest { FirstName = "di", LastName = "Ray" + tag });
        // A CreatedFrom five minutes ahead excludes every existing customer.
        var later = await service.SearchAsync(new CustomerSearchRequest { Query = tag, CreatedFrom = DateTime.UtcNow.AddMinutes(5) });

        Assert.Equal(al.Id, Assert.Single(pending.Data).Id);
        Assert.Equal("Di", Assert.Single(byName.Data).FirstName);
        Assert.Empty(later.Data);
    }

    [Fact]
    public async Task Lookup_finds_by_normalised_email_or_phone_and_gives_null_when_unknown()
    {
        using var client = await server.ClientAsync();
        var service = client.GetUnderlyingClient().Customers;
        var tag = Tag();
        // Three random digits keep the phone from matching customers made in earlier runs against
        // the same server.
        var digits = Random.Shared.Next(100, 1000);
        var customer = await client.Customers().Create().WithName("Lu", "Ko" + tag).WithEmail($"lu{tag}@example.com")
            .WithPhone($"+1 555 {digits} 4567").ExecuteAsync();

        // The email lookup is given padding and upper case, and the phone lookup brackets and a
        // hyphen; both are expected to normalise to the stored values.
        var byEmail = await client.Customers().Lookup().ByEmail($"  LU{tag}@Example.com ").ExecuteAsync();
        var byPhone = await client.Customers().Lookup().ByPhone($"+1 (555) {digits}-4567").ExecuteAsync();

        Assert.Equal(customer.Id, byEmail.Id);
        Assert.Equal(customer.Id, byPhone.Id);
        Assert.Null(await service.LookupByEmailAsync($"nobody{tag}@example.com"));
        // Unknown values give null rather than an exception.
        Assert.Null(await service.LookupByPhoneAsync("+1 000 000 0000 99"));
    }

    [Fact]
    public async Task International_phone_keeps_one_plus_and_the_digits_on_create_update_and_lookup()
    {
        using var client = await server.ClientAsync();
        var service = client.GetUnderlyingClient().Customers;
        var tag = Tag();
        var n = Random.Shared.Next(1000000, 9999999);
        var built = await client.Customers().Create().WithName("Sa", "Ud" + tag).WithEmail($"sa{tag}@example.com")
            .WithPhone($"+966 55 {n}").ExecuteAsync();
        var updated = await client.Customers().Update(built.Id).WithPhone($"+966 (50) {n}").ExecuteAsync();
        var typed = await service.CreateAsync(new CustomerRequest("Ha", "Ud" + tag) { Email = $"ha{tag}@example.com", Phone = $"+96651{n}" });

        // Spaces and brackets are removed and the single leading plus is kept, so "+966 55 n"
        // becomes "+96655n".
        Assert.Equal(($"+96655{n}", $"+96650{n}"), (built.Phone, updated.Phone));
        Assert.Equal(typed.Id, (await service.LookupByPhoneAsync($"+96651{n}"))?.Id);
        // "+1 234 567 8" holds only 8 digits, so WithPhone throws ArgumentException before any
        // request is made.
        Assert.Throws<ArgumentException>(() => client.Customers().Create().WithPhone("+1 234 567 8"));
    }

    [Fact]
    public async Task Stream_processes_every_page_and_list_all_stops_at_the_last_page()
    {
        using var client = await server.ClientAsync();
        var service = client.GetUnderlyingClient().Customers;
        var tag = Tag();
        foreach (var first in new[] { "Al", "Di", "Ed" })
            await CreateAsync(service, tag, first);
        // The bag accepts adds from any thread, and its order is unspecified, so the names are
        // sorted before comparing.
        var seen = new System.Collections.Concurrent.ConcurrentBag<string>();

        // Where drops Di before Process, so two customers are processed with no errors.
        var result = await client.Customers().Stream().SearchFor(tag).Where(c => c.FirstName != "Di")
            .Process(c => { seen.Add(c.FirstName); return Task.CompletedTask; }).ProcessAllAsync();
        // With Limit 1, ListAllAsync must follow has_next across three pages to return all three,
        // in the order Al, Di, Ed.
        var all = await service.ListAllAsync(new CustomerListRequest { Search = tag, Limit = 1 });

        Assert.Equal((2, 0, false), (result.ProcessedCount, result.ErrorCount, result.WasCancelled));
        Assert.Equal(new[] { "Al", "Ed" }, seen.OrderBy(n => n));
        Assert.Equal(new[] { "Al", "Di", "Ed" }, all.Select(c => c.FirstName));
    }

    [Fact]
    public async Task List_all_passes_on_a_server_error_on_a_later_page()
    {
        var tag = Tag();
        // The handler injects a 500 only for this test's page-2 request, so page 1 succeeds and
        // the failure comes from a later page.
        var handler = new FaultHandler((r, _) => r.RequestUri!.Query.Contains(tag) && r.RequestUri.Query.Contains("page=2") ? FaultHandler.Status(500) : null);
        using var client = CalrezoClient.Create(server.Configuration(), new HttpClient(handler));
        await client.WithAuthenticationAsync(StandInFixture.Jwt());
        // With a retry count of 0 and zero delay, the test expects the 500 to surface from
        // ListAllAsync as CalrezoServerException.
        client.WithErrorHandling(h => h.WithRetryPolicy(0, TimeSpan.Zero));
        var service = client.GetUnderlyingClient().Customers;
        foreach (var first in new[] { "Al", "Di" })
            await CreateAsync(service, tag, first);

        await Assert.ThrowsAsync<CalrezoServerException>(() => service.ListAllAsync(new CustomerListRequest { Search = tag, Limit = 1 }));
    }

    [Fact]
    public async Task Cancelled_stream_is_reported_as_cancelled()
    {
        using var client = await server.ClientAsync();

        // An already-cancelled token gives a result with nothing processed and WasCancelled true
        // instead of an exception.
        var result = await client.Customers().Stream().Process(_ => Task.CompletedTask).ProcessAllAsync(new CancellationToken(true));

        Assert.Equal((0, true), (result.ProcessedCount, result.WasCancelled));
    }

    [Fact]
    public async Task Addresses_are_created_listed_updated_and_deleted_under_their_customer()
    {
        using var client = await server.ClientAsync();
        var customer = await CreateAsync(client.GetUnderlyingClient().Customers, Tag());
        // ForCustomer scopes the address builders to this customer's id.
        var addresses = client.Customers().ForCustomer(customer.Id);

        var home = await addresses.CreateAddress().WithLabel("home").WithAddress("1 Main St", "Apt 2")
            .InLocation("Springfield", "Ohio").InCountry("us").AsDefault().ExecuteAsync();
        // Both addresses are marked default; the listing below expects the later one, office, to
        // hold the default and home to lose it.
        var office = await addresses.CreateAddress().WithLabel("office").WithAddress("9 Side Rd")
            .InLocation("Dayton", "Ohio").InCountry("US").AsDefault().ExecuteAsync();
        var moved = await addresses.UpdateAddress(home.Id).WithAddress("5 Elm St").ExecuteAsync();
        var listed = await addresses.ListAddresses().ExecuteAsync();

        Assert.Equal((customer.Id, "home", "Apt 2"), (home.CustomerId, home.Label, home.AddressLine2));
        Assert.Equal(("5 Elm St", "Apt 2", "home"), (moved.AddressLine1, moved.AddressLine2, moved.Label));
        Assert.Equal(new[] { (home.Id, false), (office.Id, true) }, listed.Select(a => (a.Id, a.IsDefault)));
        Assert.True(await addresses.DeleteAddress(office.Id).ExecuteAsync());
        Assert.Equal(home.Id, Assert.Single(await addresses.ListAddresses().ExecuteAsync()).Id);
    }

    [Fact]
    public async Task Address_country_reads_back_as_an_upper_case_code()
    {
        using var client = await server.ClientAsync();
        var customer = await CreateAsync(client.GetUnderlyingClient().Customers, Tag());

        var address = await client.Customers().ForCustomer(customer.Id).CreateAddress().WithLabel("home")
            .WithAddress("1 King Rd").InLocation("riyadh", "riyadh region").InCountry("SA").ExecuteAsync();

        Assert.Equal(("SA", "1 King Rd, Riyadh, Riyadh Region, SA"), (address.Country, address.FullAddress));
    }

    [Fact]
    public async Task Groups_are_created_listed_updated_and_deleted_with_customer_counts()
    {
        using var client = await server.ClientAsync();
        var service = client.GetUnderlyingClient().Customers;
        var groups = client.Customers().Groups();
        var tag = Tag();

        // The name's leading space is trimmed while the space before the tag stays, and a new
        // group has a CustomerCount of 0.
        var group = await groups.Create().WithName(" Gold " + tag).WithDescription("best").ExecuteAsync();
        await CreateAsync(service, tag, groups: new List<string> { group.Id });
        // A large page is taken so the group appears among groups made by other tests.
        var listed = await groups.List().Take(100).ExecuteAsync();
        var renamed = await groups.Update(group.Id).WithName("Platinum " + tag).WithDescription("better").ExecuteAsync();

        Assert.Equal(("Gold " + tag, "best", 0), (group.Name, group.Description, group.CustomerCount));
        Assert.Equal(1, listed.Data.Single(g => g.Id == group.Id).CustomerCount);
        Assert.Equal(("Platinum " + tag, "better", 1), (renamed.Name, renamed.Description, renamed.CustomerCount));
        Assert.True(await groups.Delete(group.Id).ExecuteAsync());
        // After the builder delete, a second delete through the service is not found.
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => service.DeleteGroupAsync(group.Id));
    }

    [Fact]
    public async Task Update_builder_keeps_the_customers_groups()
    {
        using var client = await server.ClientAsync();
        var groups = client.Customers().Groups();
        var tag = Tag();
        var group = await groups.Create().WithName("Keep " + tag).ExecuteAsync();
        var customer = await CreateAsync(client.GetUnderlyingClient().Customers, tag, groups: new List<string> { group.Id });

        // An update that only deactivates must keep the customer's group membership, so the group
        // still counts 1 customer.
        await client.Customers().Update(customer.Id).Deactivate().ExecuteAsync();

        Assert.Equal(1, (await groups.List().Take(100).ExecuteAsync()).Data.Single(g => g.Id == group.Id).CustomerCount);
    }

    [Fact]
    public async Task Invalid_input_is_refused_before_any_request()
    {
        using var client = await server.ClientAsync();
        var service = client.GetUnderlyingClient().Customers;

        // All three problems are reported together in one exception message.
        var invalid = await Assert.ThrowsAsync<CustomerValidationException>(() =>
            service.CreateAsync(new CustomerRequest("A", "B") { Email = "not-an-email", Phone = "123", Type = "robot" }));
        Assert.Contains("Invalid email format", invalid.Message);
        Assert.Contains("Phone must be at least 10 digits", invalid.Message);
        Assert.Contains("Type must be one of", invalid.Message);
        // Ids that are not GUIDs, such as "42" and "g-1", throw ArgumentException before any
        // request.
        await Assert.ThrowsAsync<ArgumentException>(() => service.GetByIdAsync("42"));
        await Assert.ThrowsAsync<ArgumentException>(() => service.UpdateGroupAsync("g-1", new CustomerGroupRequest("x")));
        // An unknown status and an end date before the start are refused as
        // CustomerValidationException.
        await Assert.ThrowsAsync<CustomerValidationException>(() =>
            client.Customers().Search().WithStatuses("gone").CreatedBetween(DateTime.UtcNow, DateTime.UtcNow.AddDays(-1)).ExecuteAsync());
        Assert.Throws<ArgumentException>(() => client.Customers().Create().WithPhone("555-12"));
        // A create builder with a name but no email or phone throws InvalidOperationException at
        // ExecuteAsync.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.Customers().Create().WithName("A", "B").ExecuteAsync());
    }

    [Fact]
    public async Task Refused_create_and_update_hand_their_errors_to_the_exception()
    {
        using var client = await server.ClientAsync();
        var service = client.GetUnderlyingClient().Customers;
        // An empty last name and an email without "@" fail validation.
        var request = new CustomerRequest("A", "") { Email = "no-at", Phone = "5551234567" };

        var created = await Assert.ThrowsAsync<CustomerValidationException>(() => service.CreateAsync(request));
        var updated = await Assert.ThrowsAsync<CustomerValidationException>(() => service.UpdateAsync(Guid.NewGuid().ToString(), request));

        // The errors come in a fixed order, last name before email, and update, given a random id,
        // reports the same list, so validation runs before the id is used.
        Assert.Equal(new[] { "Last name is required", "Invalid email format" }, created.Errors);
        Assert.Equal(created.Errors, updated.Errors);
    }

    [Fact]
    public async Task Server_refusals_become_typed_errors()
    {
        using var client = await server.ClientAsync();
        var service = client.GetUnderlyingClient().Customers;
        var tag = Tag();
        var customer = await CreateAsync(service, tag);

        // The same tag and first name repeat the email, which the server refuses as a conflict.
        await Assert.ThrowsAsync<CalrezoConflictException>(() => CreateAsync(service, tag));
        var missing = await Assert.ThrowsAsync<CalrezoValidationException>(() => service.CreateGroupAsync(new CustomerGroupRequest()));
        Assert.Contains(missing.ValidationErrors, e => e.Field == "name");
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => client.Customers().ForCustomer(Guid.NewGuid().ToString()).ListAddresses().ExecuteAsync());
        // Updating an address id the customer does not have is expected to throw
        // InvalidOperationException rather than a not-found error.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            client.Customers().ForCustomer(customer.Id).UpdateAddress(Guid.NewGuid().ToString()).WithLabel("x").ExecuteAsync());
    }

    [Fact]
    public void Groups_addresses_and_listings_read_through_the_json_context()
    {
        // The JSON uses snake_case keys, which the context maps to the model properties; no server
        // is involved.
        var json = CalrezoJsonContext.Instance;
        const string group = "{\"id\":\"r0123456789abcd\",\"name\":\"Gold\",\"description\":\"best\"}";
        const string customer = "{\"id\":\"c1\",\"first_name\":\"Ed\"}";

        var address = json.Deserialize<CustomerAddress>("{\"id\":\"r0123456789abcd\",\"customer_id\":\"r0123456789abce\",\"label\":\"home\"," +
            "\"is_default\":true,\"address_line1\":\"1 Main St\",\"city\":\"riyadh\",\"country\":\"sa\"}");
        var groups = json.Deserialize<CustomerGroupListResponse>($"{{\"data\":[{group}],\"count\":1}}");
        var members = json.Deserialize<CustomerGroupMembersResponse>($"{{\"data\":[{customer}],\"count\":1,\"group_id\":\"r0123456789abcd\"}}");
        var listed = json.Deserialize<CustomerListResponse>($"{{\"data\":[{customer}],\"page\":2,\"limit\":1,\"count\":1,\"total_count\":3,\"has_next\":true}}");

        Assert.Equal(("r0123456789abcd", "Gold", "best"), (groups.Data[0].Id, groups.Data[0].Name, groups.Data[0].Description));
        Assert.Equal(("r0123456789abce", "home", true), (address.CustomerId, address.Label, address.IsDefault));
        // TryValidate accepts an address carrying only these fields.
        Assert.True(address.TryValidate(out _));
        Assert.Equal(("Ed", 1, "r0123456789abcd"), (members.Data[0].FirstName, members.Count, members.GroupId));
        Assert.Equal(("c1", 2, 3, true), (listed.Data[0].Id, listed.Page, listed.TotalCount, listed.HasNext));
    }
}
