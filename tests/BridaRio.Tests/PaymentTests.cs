/*
 * Tests cover payments through the public API service and reuse the OrderTests helpers, so each
 * payment is for a fresh order with a total of 5. They follow a payment from creation to
 * confirmation, check which providers the server settings enable, and take paylinks through
 * capture and cancel, with failures mapped to the not-found, validation and conflict exceptions.
 */
using BridaRio.Exceptions;
using Newtonsoft.Json.Linq;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class PaymentTests(StandInFixture server)
{
    [Fact]
    public async Task Confirmed_payment_marks_the_order_paid()
    {
        var api = await OrderTests.ApiAsync(server);
        var order = await OrderTests.NewOrderAsync(api);
        var id = (string)order["id"]!;
        // The debitnet completed count is read before and after, so payments made by other tests
        // do not matter.
        var before = Completed(await api.GetPaymentsStatusAsync());

        var payment = (await api.PostPaymentsOrdersAsync(new { order_id = id, provider = "debitnet" }))["data"]!;
        var read = (await api.GetPaymentsOrdersAsync((string)payment["payment_id"]!))["data"]!;
        Assert.Equal("pending", (string)read["status"]!);
        // The amount is the order total of 5 from NewOrderAsync.
        Assert.Equal(5.0, (double)read["amount"]!);
        Assert.EndsWith((string)payment["payment_id"]!, (string)payment["transaction"]!["url"]!);

        // Confirming the order completes its payment and moves the order to confirmed with
        // payment_status completed.
        var confirmed = (await api.PostOrdersConfirmAsync(id))["data"]!;
        Assert.Equal("completed", (string)confirmed["payment"]!["status"]!);
        var paid = (await api.GetV1Orders2Async(id))["data"]!;
        Assert.Equal("completed", (string)paid["payment_status"]!);
        Assert.Equal("confirmed", (string)paid["order_status"]!);
        Assert.Equal(before + 1, Completed(await api.GetPaymentsStatusAsync()));

        // Once the order is paid, a new payment for it and a second confirm are both conflicts.
        await Assert.ThrowsAsync<CalrezoConflictException>(() => api.PostPaymentsOrdersAsync(new { order_id = id }));
        await Assert.ThrowsAsync<CalrezoConflictException>(() => api.PostOrdersConfirmAsync(id));

        // Picks the debitnet entry by name, so other providers are ignored; Single throws if that
        // entry is missing or repeated.
        static int Completed(JObject status) => (int)status["data"]!["providers"]!.Single(p => (string)p["provider"]! == "debitnet")["payments_completed"]!;
    }

    [Fact]
    public async Task Payment_needs_an_order_and_an_enabled_provider()
    {
        var api = await OrderTests.ApiAsync(server);
        var id = (string)(await OrderTests.NewOrderAsync(api))["id"]!;
        // With no body, the only error is on order_id.
        var missing = await Assert.ThrowsAsync<CalrezoValidationException>(() => api.PostPaymentsOrdersAsync());
        Assert.Equal("order_id", missing.ValidationErrors.Single().Field);
        // oldpay is refused as a validation error here, and the provider test below shows it has
        // no config.
        await Assert.ThrowsAsync<CalrezoValidationException>(() => api.PostPaymentsOrdersAsync(new { order_id = id, provider = "oldpay" }));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.PostPaymentsOrdersAsync(new { order_id = "missing" }));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.GetPaymentsOrdersAsync("missing"));
    }

    [Fact]
    public async Task Providers_and_their_config_come_from_the_settings()
    {
        var api = await OrderTests.ApiAsync(server);
        var providers = await api.GetV1ProvidersAsync();
        var config = await api.GetProvidersConfigAsync("cardpay");
        // The listing holds only cardpay and debitnet, in that order.
        Assert.Equal(new[] { "cardpay", "debitnet" }, providers["data"]!.Select(p => (string)p["key"]!));
        Assert.Equal("cardpay-demo", (string)config["data"]!["config"]!["merchant_id"]!);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.GetProvidersConfigAsync("oldpay"));
    }

    [Fact]
    public async Task Paylinks_are_created_listed_captured_and_cancelled()
    {
        var api = await OrderTests.ApiAsync(server);
        // A fresh org_app_id limits the listing below to this test's two paylinks.
        var app = Guid.NewGuid().ToString("N");
        var captured = (string)(await api.PostProvidersPaylinksAsync(new { provider = "cardpay", org_app_id = app, amount = 12.0 }))["data"]!["id"]!;
        var cancelled = (string)(await api.PostProvidersPaylinksAsync(new { provider = "debitnet", org_app_id = app, amount = 3.0 }))["data"]!["id"]!;

        // Filtering by cardpay leaves only the first paylink.
        var listed = await api.GetProvidersPaylinksAsync("cardpay", app);
        Assert.Equal(captured, (string)listed["data"]!.Single()["id"]!);
        // No currency was sent, yet KWD comes back.
        Assert.Equal("KWD", (string)(await api.GetProvidersPaylinks2Async(cancelled))["data"]!["currency"]!);
        // Capturing 10 of the 12 reports captured_amount 10.
        Assert.Equal(10.0, (double)(await api.PostPaylinksCaptureAsync(captured, new { amount = 10.0 }))["data"]!["captured_amount"]!);
        Assert.Equal("cancelled", (string)(await api.PostPaylinksCancelAsync(cancelled))["data"]!["status"]!);

        // A captured paylink cannot be cancelled.
        await Assert.ThrowsAsync<CalrezoConflictException>(() => api.PostPaylinksCancelAsync(captured));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.PostPaylinksCaptureAsync("missing"));
        var invalid = await Assert.ThrowsAsync<CalrezoValidationException>(() => api.PostProvidersPaylinksAsync(new { provider = "oldpay" }));
        // An unknown provider and a missing amount are reported in that order.
        Assert.Equal(new[] { "provider", "amount" }, invalid.ValidationErrors.Select(e => e.Field));
    }
}
