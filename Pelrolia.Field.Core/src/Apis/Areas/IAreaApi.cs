/*
 * Refit client for technician areas: GET /technician/assigned lists assigned areas, and POST
 * /technician/assign sends a new assignment.
 */
using Pelrolia.Field.Core.Apis.Areas.ViewModels;
using Refit;
namespace Pelrolia.Field.Core.Apis.Areas
{
    public interface IAreaApi
    {
        [Get("/technician/assigned")]
        Task<List<AreaView>> GetAreas();
        [Post("/technician/assign")]
        Task AssignAreas([Body] AssignTechnicianAreasCommand command);
    }
}
