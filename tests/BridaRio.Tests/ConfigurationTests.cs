/*
 * Checks InMemoryConfiguration, where colon-separated keys form nested sections: values are
 * reachable by full path or through sections, a write through a section changes the root key,
 * children keep insertion order, and lookups ignore case.
 */
using BridaRio.Configuration;

namespace BridaRio.Tests;

public sealed class ConfigurationTests
{
    [Fact]
    public void Sections_read_colon_keys_and_list_their_children()
    {
        var config = new InMemoryConfiguration();
        config.AddInMemory("Calrezo:BaseUrl", "http://127.0.0.1:5000");
        config.AddInMemory("Calrezo:Retry:Max", "3");
        config.AddInMemory("Calrezo:Retry:Delay", "200");
        config.AddInMemory("Logging", "Warning");

        var calrezo = config.GetSection("Calrezo");
        var retry = calrezo.GetSection("Retry");
        // Setting Value on a section writes through to the root, so config["Calrezo:Retry:Max"]
        // reads "5" afterwards.
        retry.GetSection("Max").Value = "5";

        Assert.Equal("http://127.0.0.1:5000", config["Calrezo:BaseUrl"]);
        Assert.Equal("http://127.0.0.1:5000", calrezo["BaseUrl"]);
        Assert.Equal("5", config["Calrezo:Retry:Max"]);
        Assert.Equal("Calrezo:Retry", retry.Path);
        Assert.Equal(new[] { "Calrezo", "Logging" }, config.GetChildren().Select(c => c.Key));
        Assert.Equal(new[] { "BaseUrl", "Retry" }, calrezo.GetChildren().Select(c => c.Key));
        // Max is listed before Delay although Delay sorts first, so children follow insertion
        // order rather than alphabetical order.
        Assert.Equal(new[] { "Calrezo:Retry:Max", "Calrezo:Retry:Delay" }, retry.GetChildren().Select(c => c.Path));
        Assert.Null(calrezo["Missing"]);
    }

    [Fact]
    public void Keys_are_found_in_any_case()
    {
        var config = new InMemoryConfiguration();
        config.AddInMemory("Calrezo:BaseUrl", "http://x");

        // The lower-case path still finds the value stored under "Calrezo:BaseUrl".
        Assert.Equal("http://x", config["calrezo:baseurl"]);
        Assert.Equal("http://x", Assert.Single(config.GetSection("calrezo").GetChildren()).Value);
    }
}
