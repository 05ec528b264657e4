/*
 * A JSON request body that carries a list of offer requests under "offers".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BridaRio.Models;

public sealed class OfferBulkRequest
{
    [JsonProperty("offers")]
    public List<OfferRequest> Offers { get; set; } = new();
}
