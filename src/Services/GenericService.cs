/*
 * Stores the client handed to it and, in the code here, defines no operations of its own.
 */
using System.Net.Http;
using BridaRio.Client;
using BridaRio.Models;

namespace BridaRio.Services;

internal sealed class GenericService : IGenericService
{
    private readonly BaseCalrezoClient _client;

    public GenericService(BaseCalrezoClient client)
    {
        _client = client;
    }
}
