/*
 * Checks the console logger and the logger plumbing. Capture swaps Console.Out for a StringWriter
 * and runs the logging calls. It restores the original writer in a finally block even if they
 * throw, then splits the text into non-empty lines. Stamp matches the time prefix that every
 * console line starts with.
 */
using BridaRio.Client;
using BridaRio.Logging;
using BridaRio.Models;

namespace BridaRio.Tests;

[Collection("stand-in")]
public sealed class LoggingTests(StandInFixture server)
{
    private const string Stamp = @"^\[\d{2}:\d{2}:\d{2}\.\d{3}\] ";

    private static string[] Capture(Action log)
    {
        var original = Console.Out;
        using var writer = new StringWriter();
        Console.SetOut(writer);
        try { log(); }
        finally { Console.SetOut(original); }
        return writer.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void Console_logger_writes_formatted_lines_at_and_above_its_level_only()
    {
        using var provider = new ConsoleLoggerProvider(LogLevel.Warning);
        var logger = provider.CreateLogger("BridaRio.Sync.OrderSync");

        var lines = Capture(() =>
        {
            logger.LogInformation("not written");
            logger.LogWarning("stock low for {Sku}", "SKU-1");
            // The error line is followed by the exception on a line of its own, given as type and
            // message. That is why two calls produce three lines.
            logger.LogError(new InvalidOperationException("boom"), "sync failed");
        });

        Assert.Equal(3, lines.Length);
        // Only the last segment of the category name is written, hence OrderSync, and the {Sku}
        // placeholder is filled from the argument.
        Assert.Matches(Stamp + "WARN OrderSync: stock low for SKU-1$", lines[0]);
        Assert.Matches(Stamp + "ERROR OrderSync: sync failed$", lines[1]);
        Assert.Equal("System.InvalidOperationException: boom", lines[2]);
    }

    [Fact]
    public void Typed_logger_is_named_after_its_type_and_passes_both_levels_while_null_logger_writes_nothing()
    {
        using var provider = new ConsoleLoggerProvider(LogLevel.Information);
        // The logger's own level is Debug, but the provider's Information level still drops the
        // Debug line.
        var logger = new CalrezoLogger<Dictionary<string, List<int>>>(provider, LogLevel.Debug);

        var lines = Capture(() =>
        {
            logger.LogDebug("dropped by the provider");
            // Only two arguments are given. 12.345 formatted with F1 gives 12.3, the null prints
            // as null, and {Retries} stays in the text unchanged.
            logger.LogInformation("took {Ms:F1} ms for {Sku} after {Retries}", 12.345, null!);
            NullLogger.Instance.LogCritical("dropped by the null logger");
        });

        Assert.True(logger.IsEnabled(LogLevel.Debug));
        // The null logger reports every level as disabled, Critical included.
        Assert.False(NullLogger.Instance.IsEnabled(LogLevel.Critical));
        // Generic type names are written with their arguments in angle brackets, using the runtime
        // names String and Int32.
        Assert.Matches(Stamp + @"INFO Dictionary<String, List<Int32>>: took 12\.3 ms for null after \{Retries\}$", Assert.Single(lines));
    }

    [Fact]
    public async Task Services_write_their_lines_to_the_configured_logger()
    {
        var logger = new ListLogger();
        using var client = await server.ClientAsync(logger);
        var ivId = "log-" + Guid.NewGuid().ToString("N");

        await client.GetUnderlyingClient().Products.CreateAsync(new ProductRequest(ivId) { NameEn = "Tea", NameAr = "شاي" });

        Assert.Contains("Product created with IV ID: " + ivId, logger.Lines);
        // Lines from other services reach the same configured logger, not only lines from the
        // product service.
        Assert.Contains("SkuService initialized with max 25 concurrent operations", logger.Lines);
    }
}
