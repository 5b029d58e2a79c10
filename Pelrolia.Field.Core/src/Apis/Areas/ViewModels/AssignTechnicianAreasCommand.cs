/*
 * Carries the area ids to assign; the list may be null.
 */
using System;
using System.Collections.Generic;

namespace Pelrolia.Field.Core.Apis.Areas.ViewModels;

public class AssignTechnicianAreasCommand
{
    public List<Guid>? Areas { get; set; }
}
