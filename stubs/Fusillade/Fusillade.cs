// Stands in for Fusillade (request prioritising HTTP handler; the package is not served here):
// only the priority and the handler that Core's MobileApiFactory uses. Requests are passed on as they come.
namespace Fusillade;

public enum Priority
{
    UserInitiated,
}

public class RateLimitedHttpMessageHandler : DelegatingHandler
{
    public RateLimitedHttpMessageHandler(HttpMessageHandler handler, Priority priority) : base(handler)
    {
    }
}
