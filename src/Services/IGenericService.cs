namespace BridaRio.Services;

/// <summary>
/// Generic service; the raw generic routes are on IPublicApiService.
/// </summary>
public interface IGenericService
{
}
