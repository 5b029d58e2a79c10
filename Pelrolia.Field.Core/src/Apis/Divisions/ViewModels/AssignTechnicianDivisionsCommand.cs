/*
 * Carries the division ids to assign; the list may be null.
 */
using System;
using System.Collections.Generic;

namespace Pelrolia.Field.Core.Apis.Divisions.ViewModels;

public class AssignTechnicianDivisionsCommand
{
    public List<Guid>? Divisions { get; set; }
}
