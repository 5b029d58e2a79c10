/*
 * Refit client for tasks: outstanding tasks are queried by POST with a filter body, a single
 * task's basic view by GET with its id in the route, and the remaining POSTs start progress and
 * set, clear or add route data.
 */
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Pelrolia.Field.Core.Tasks.Views;
using Refit;

namespace Pelrolia.Field.Core.Apis.Tasks
{
    public interface ITaskApi
    {
        [Post("/queries/outstanding")]
        Task<List<TaskMapItem>> GetTasks([Body] GetOutstandingTasksRequest request);
        [Get("/queries/{id}/basic")]
        Task<TaskMapItem> GetItem([AliasAs("id")] Guid id);
        [Post("/actions/start")]
        Task StartProgress([Body]StartTaskProgressCommand command);
        [Post("/route/position")]
        Task SetPosition([Body] SetTaskPositionCommand command);
        [Post("/route/clear")]
        Task ClearRoutes([Body] ClearRouteCommand command);
        [Post("/route/add")]
        Task AddRoute([Body] AddRouteCommand command);
    }
}
