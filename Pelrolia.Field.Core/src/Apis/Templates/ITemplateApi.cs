/*
 * Refit client whose GetAdhocTemplates issues GET /adhoc and returns the list of task templates.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Refit;

namespace Pelrolia.Field.Core.Apis.Templates
{
    public interface ITemplateApi
    {
        [Get("/adhoc")]
        Task<List<TaskTemplate>> GetAdhocTemplates();
    }
}
