/*
 * Names a division by id, with a flag marking it selected.
 */
using System;

namespace Pelrolia.Field.Core.Apis.Divisions.ViewModels;

public class DivisionView
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public bool IsSelected { get; set; }
}
