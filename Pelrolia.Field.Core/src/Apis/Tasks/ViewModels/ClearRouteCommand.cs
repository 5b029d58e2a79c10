/*
 * Carries only the id whose route is to be cleared.
 */
using System;

namespace Pelrolia.Field.Core.Apis.Tasks.ViewModels;

public class ClearRouteCommand
{
    public Guid Id { get; set; }
}
