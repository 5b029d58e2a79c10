/*
 * Carries the access group names sent with an outstanding-tasks request.
 */
using System.Collections.Generic;

namespace Pelrolia.Field.Core.Apis.Tasks.ViewModels;

public class GetOutstandingTasksRequest
{
    public List<string>? AccessGroups { get; set; }
}
