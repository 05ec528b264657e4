using System.Net.Http;
using System.Net.Http.Headers;
using BridaRio.Client;
using BridaRio.Models;
using Newtonsoft.Json;

namespace BridaRio.Services;

/// <summary>
/// Implementation of IOrderService for .NET Framework 4.8
/// </summary>
internal sealed class OrderService : IOrderService
{
    /// <summary>
    /// Takes no client, unlike the other services, so it holds no connection state.
    /// </summary>
    public OrderService()
    {
    }
}
