/*
 * Drives the public API's webhook subscription endpoints through the API from OrderTests.ApiAsync:
 * one test walks a subscription through create, list, read, patch and delete with their error
 * cases, the other checks test deliveries, secret rotation and replay. Responses are untyped
 * JObjects with the payload under "data". Sign recomputes the signature expected on a delivery
 * from the secret returned at creation or after rotation.
 */
using System.Security.Cryptography;
using System.Text;
using BridaRio.Exceptions;
using BridaRio.Services;
using Newtonsoft.Json.Linq;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class WebhookTests(StandInFixture server)
{
    /// <summary>
    /// Every subscription gets the same two events, and a second call with the same URL is what
    /// triggers the conflict.
    /// </summary>
    private static Task<JObject> SubscribeAsync(IPublicApiService api, string url) =>
        api.PostV1WebhookSubscriptionsAsync(new { url, events = new[] { "order.created", "order.updated" } });

    /// <summary>
    /// HMAC-SHA256 of the UTF-8 payload keyed by the UTF-8 secret; ToHexString gives uppercase hex,
    /// so it is lowered before "sha256=" is prepended.
    /// </summary>
    private static string Sign(string secret, string payload) =>
        "sha256=" + Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(payload))).ToLowerInvariant();

    [Fact]
    public async Task Webhook_subscription_is_created_read_changed_and_deleted()
    {
        var api = await OrderTests.ApiAsync(server);
        var url = $"https://hooks.example.test/{Guid.NewGuid():N}";
        var created = (await SubscribeAsync(api, url))["data"]!;
        var id = (string)created["id"]!;
        Assert.StartsWith("whsec_", (string)created["secret"]!);

        var listed = (await api.GetV1WebhookSubscriptionsAsync())["data"]!.Single(s => (string)s["id"]! == id);
        var read = (await api.GetV1WebhookSubscriptions2Async(id))["data"]!;
        // The secret appears only in the create response; listings leave it out.
        Assert.Null(listed["secret"]);
        Assert.Equal(url, (string)read["url"]!);
        // Only active is sent, so both events remain.
        var changed = (await api.PatchV1WebhookSubscriptionsAsync(id, new { active = false }))["data"]!;
        Assert.False((bool)changed["active"]!);
        Assert.Equal(2, changed["events"]!.Count());

        await Assert.ThrowsAsync<CalrezoConflictException>(() => SubscribeAsync(api, url));
        await Assert.ThrowsAsync<CalrezoValidationException>(() => SubscribeAsync(api, "not a url"));
        await api.DeleteV1WebhookSubscriptionsAsync(id);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.GetV1WebhookSubscriptions2Async(id));
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.DeleteV1WebhookSubscriptionsAsync(id));
    }

    [Fact]
    public async Task Test_event_and_replay_are_recorded_signed_with_the_current_secret()
    {
        var api = await OrderTests.ApiAsync(server);
        var subscription = (await SubscribeAsync(api, $"https://hooks.example.test/{Guid.NewGuid():N}"))["data"]!;
        var id = (string)subscription["id"]!;

        var test = (await api.PostWebhookSubscriptionsTestAsync(id))["data"]!;
        Assert.Equal("order.created", (string)test["event"]!);
        Assert.Equal(Sign((string)subscription["secret"]!, (string)test["payload"]!), (string)test["signature"]!);

        var secret = (string)(await api.PostWebhookSubscriptionsRotateSecretAsync(id))["data"]!["secret"]!;
        Assert.NotEqual((string)subscription["secret"]!, secret);
        // The replay keeps the original payload but is signed with the rotated secret and counts
        // as attempt 2.
        var replay = (await api.PostDeliveriesReplayAsync(id, (string)test["delivery_id"]!))["data"]!;
        Assert.Equal((string)test["payload"]!, (string)replay["payload"]!);
        Assert.Equal(Sign(secret, (string)replay["payload"]!), (string)replay["signature"]!);
        Assert.Equal(2, (int)replay["attempt"]!);

        // With limit 1 the newest pending delivery is the replay, while total still counts both.
        var latest = await api.GetWebhookSubscriptionsDeliveriesAsync(id, "pending", 1);
        Assert.Equal((string)replay["delivery_id"]!, (string)latest["data"]!.Single()["delivery_id"]!);
        Assert.Equal(2, (int)latest["total"]!);
        Assert.Empty((await api.GetWebhookSubscriptionsDeliveriesAsync(id, "delivered"))["data"]!);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.PostDeliveriesReplayAsync(id, "missing"));
    }
}
