/*
 * Carries only the id of the task whose progress starts.
 */
using System;

namespace Pelrolia.Field.Core.Apis.Tasks.ViewModels;

public class StartTaskProgressCommand
{
    public Guid Id { get; set; }
}
