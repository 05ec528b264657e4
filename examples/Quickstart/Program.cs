/*
 * Command-line sample that builds a client from a base URL and a JWT given as arguments and prints
 * the answers of the three health calls; it returns 1 when fewer than two arguments are given, and
 * 0 after all three calls print.
 */
using BridaRio.Client;

// Usage: dotnet run --project examples/Quickstart -- <base-url> <jwt>
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: Quickstart <base-url> <jwt>");
    return 1;
}

using var client = await CalrezoClient.CreateClientAsync(
    config => config.WithBaseUrl(args[0]).WithTimeout(TimeSpan.FromSeconds(30)),
    args[1]);
var api = client.GetUnderlyingClient();

var health = await api.Health.GetHealthAsync();
Console.WriteLine($"health: {health.Status} (version {health.Version}, {health.Environment}, {health.Timestamp})");
var system = await api.Health.GetSystemHealthAsync();
Console.WriteLine($"system: {system.Status}, up {system.UptimeSeconds:F1} s, subsystem {system.SystemHealth?.Status}");
var ping = await api.Health.GetPingAsync();
Console.WriteLine($"ping: {ping.Message} at {ping.Timestamp}");
return 0;
