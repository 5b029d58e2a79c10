/*
 * Refit client for technician divisions, shaped like the area client: GET /technician/assigned
 * lists them and POST /technician/assign sets them.
 */
using Pelrolia.Field.Core.Apis.Divisions.ViewModels;
using Refit;
namespace Pelrolia.Field.Core.Apis.Divisions
{
    public interface IDivisionApi
    {
        [Get("/technician/assigned")]
        Task<List<DivisionView>> GetDivisions();
        [Post("/technician/assign")]
        Task AssignDivisions([Body] AssignTechnicianDivisionsCommand command);
    }
}
