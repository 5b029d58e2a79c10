/*
 * Carries the access group names sent with a locations request.
 */
using System.Collections.Generic;

namespace Pelrolia.Field.Core.Apis.Locations.Views;

public class GetLocationsRequest
{
    public List<string>? AccessGroups { get; set; }
}
