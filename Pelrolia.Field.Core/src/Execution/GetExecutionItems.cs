/*
 * Serves a MediatR request for task execution items by combining items from the execution API with
 * ad hoc items kept in the local machine blob cache. API items are read from the "execution-items"
 * cache entry and fetched from the API on a miss or expiry, or whenever a reset is requested while
 * connected. Ad hoc items come from a separate key and are merged into both results.
 */
namespace Pelrolia.Field.Core.Execution;
using Akavache;
using Authentication;
using Behaviors;
using Connectivity;
using MediatR;
using Apis.Execution;
using Apis.Services;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Microsoft.Extensions.Logging;
using System.Reactive.Linq;


public static class GetExecutionItems
{
    /// <summary>
    /// Reset forces a refresh only when online; Window is the absolute cache expiry, defaulting to
    /// 24 hours from now.
    /// </summary>
    public class Request : IRequest<List<TaskExecutionItem>>, IResilientAction
    {
        public bool Reset { get; set; }
        public DateTimeOffset? Window { get; set; }
    }
    
    public class Handler(
        IMobileApiFactory apiFactory,
        IApiDirectory apiDirectory,
        ICurrentSession currentSession,
        ILogger<GetExecutionItems.Handler> logger,
        IConnectivityService connectivityService) : IRequestHandler<Request, List<TaskExecutionItem>>
    {
        private readonly IBlobCache _cache = BlobCache.LocalMachine;
        
        public async Task<List<TaskExecutionItem>> Handle(Request request,
            CancellationToken cancellationToken)
        {
            // Creates a client per call with the current session token at user-initiated priority;
            // both the reset and cache-miss paths use it.
            async Task<List<TaskExecutionItem>> Fetch()
            {
                logger.LogInformation("Getting Execution Items");
                var session = await currentSession.Get(cancellationToken);
                var api = apiFactory.Create<IExecutionApi>(apiDirectory.ExecutionUrl, session.AccessToken, Fusillade.Priority.UserInitiated);
                return await api.GetExecutionItems();
            }

            async Task<List<TaskExecutionItem>> GetAdhocItems()
            {
                return await _cache.GetOrFetchObject("adhoc-execution-items", () => Task.FromResult(new List<TaskExecutionItem>()))
                    .FirstOrDefaultAsync();
            }

          
            // An offline reset falls through to the cached path instead of failing.
            if (request.Reset && connectivityService.IsConnected())
            {
                logger.LogInformation("Resetting Tasks in Cache");
                var tasksFromApi = await Fetch();
                await _cache.Invalidate("execution-items");
                await _cache.InsertObject("execution-items", tasksFromApi, request.Window ?? DateTimeOffset.Now.AddHours(24));
                var adhocItems = await GetAdhocItems();
                // Union drops duplicates by TaskExecutionItem equality and keeps API items first.
                return tasksFromApi.Union(adhocItems).ToList();
            }

            var cachedItems = await _cache.GetOrFetchObject("execution-items", Fetch, request.Window ?? DateTimeOffset.Now.AddHours(24))
                .FirstOrDefaultAsync();
            var otherAdhocItems = await GetAdhocItems();
            return cachedItems.Union(otherAdhocItems).ToList();
        }
    }
}
