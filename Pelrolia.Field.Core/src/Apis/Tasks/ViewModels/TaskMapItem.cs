using System;
using Pelrolia.Field.Core.Tasks.Views;

namespace Pelrolia.Field.Core.Apis.Tasks.ViewModels;

/// <summary>
/// An assigned task as the outstanding-tasks query returns it. Distance and PrettyDistance are
/// filled on the device from its current position.
/// </summary>
public class TaskMapItem
{
    public Guid Id { get; set; }

    public string? Identifier { get; set; }

    public string? Title { get; set; }

    public string? Description { get; set; }

    public string? Template { get; set; }

    public TaskItemStatusEnum Status { get; set; }

    public string? Reason { get; set; }

    public string? AssignedTo { get; set; }

    public bool IsAdhocTask { get; set; }

    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public double Distance { get; set; }

    public string? PrettyDistance { get; set; }

    public string? LocationId { get; set; }

    public string? LocationName { get; set; }
}
