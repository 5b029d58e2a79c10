/*
 * Reports whether any cached execution item is marked ReadyToCommit, that is, still waiting to be
 * sent to the server.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Pelrolia.Field.Core.Apis.Execution.Views;
using MediatR;

namespace Pelrolia.Field.Core.Cache;

public static class HasOutstandingTasks
{
    public class Request : IRequest<bool>
    {
        public bool IgnoreConnectivity { get; set; }
    }

    public class Handler : IRequestHandler<Request, bool>
    {

        public async Task<bool> Handle(Request request, CancellationToken cancellationToken)
        {
            var count = new OutstandingTasksView
            {
                HasOutstandingTasks = false
            };

            var items = await BlobCache.LocalMachine.GetAllObjects<TaskExecutionDirtyItem>();
            // A null result from the cache counts as zero items, which makes the answer false.
            count.ExecutionItems = items?.Where(x => x.ReadyToCommit).ToList().Count ?? 0;

            return count.ExecutionItems > 0;
        }
    }
}
