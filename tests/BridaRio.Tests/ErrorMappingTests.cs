using BridaRio.Client;
using BridaRio.Exceptions;
using BridaRio.Models;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class ErrorMappingTests(StandInFixture server)
{
    [Fact]
    public async Task Error_answers_become_typed_exceptions_with_message_and_request_id_from_the_body()
    {
        using var client = await server.ClientAsync();
        var api = client.GetUnderlyingClient();
        var ivId = "err-" + Guid.NewGuid().ToString("N");
        await api.Products.CreateAsync(new ProductRequest(ivId) { NameEn = "Tea", NameAr = "شاي" });

        var notFound = await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.Products.GetByIvIdAsync(ivId + "-missing"));
        var conflict = await Assert.ThrowsAsync<CalrezoConflictException>(() =>
            api.Products.CreateAsync(new ProductRequest(ivId) { NameEn = "Tea", NameAr = "شاي" }));
        var invalid = await Assert.ThrowsAsync<CalrezoValidationException>(() => api.PublicApi.PostV1ProductsAsync(new { name_en = "Tea" }));
        using var anonymous = CalrezoClient.Create(server.Configuration());
        var unauthenticated = await Assert.ThrowsAsync<CalrezoAuthenticationException>(() =>
            anonymous.GetUnderlyingClient().Products.GetByIvIdAsync(ivId));

        Assert.Equal("is required", Assert.Single(invalid.GetFieldErrors("iv_id")).Message);
        var expected = new (CalrezoException Error, string Text)[]
        {
            (notFound, $"Product '{ivId}-missing' not found{Environment.NewLine}"),
            (conflict, $"Product '{ivId}' already exists{Environment.NewLine}"),
            (invalid, $"Product validation failed{Environment.NewLine}Validation errors:{Environment.NewLine}  - iv_id: is required{Environment.NewLine}"),
            (unauthenticated, $"Missing or invalid access token{Environment.NewLine}")
        };
        Assert.All(expected, e =>
        {
            Assert.Matches("^[0-9a-f]{32}$", e.Error.RequestId);
            Assert.Equal($"{e.Text}Request ID: {e.Error.RequestId}{Environment.NewLine}", e.Error.Message);
        });
    }
}
