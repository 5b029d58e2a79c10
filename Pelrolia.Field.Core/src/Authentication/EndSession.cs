using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Pelrolia.Field.Core.Authentication;

/// <summary>
/// Ends the current session by clearing it; callers wipe their caches and open the logout page.
/// </summary>
public static class EndSession
{
    public class Command : IRequest
    {
    }

    public class Handler : IRequestHandler<Command>
    {
        private readonly ICurrentSession _currentSession;

        public Handler(ICurrentSession currentSession)
        {
            _currentSession = currentSession;
        }

        public Task Handle(Command command, CancellationToken cancellationToken)
        {
            _currentSession.Clear();
            return Task.CompletedTask;
        }
    }
}
