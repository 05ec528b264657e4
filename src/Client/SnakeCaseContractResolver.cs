using BridaRio.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace BridaRio.Client;

internal  sealed class SnakeCaseContractResolver : DefaultContractResolver
{
    /// <summary>
    /// Property names are written and read in snake_case, so a member named RequestId maps to
    /// "request_id".
    /// </summary>
    public SnakeCaseContractResolver() => NamingStrategy = new SnakeCaseNamingStrategy();
}
