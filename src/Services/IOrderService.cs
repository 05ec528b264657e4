namespace BridaRio.Services;

/// <summary>
/// Order service; the raw order routes are on IPublicApiService.
/// </summary>
public interface IOrderService
{
}
