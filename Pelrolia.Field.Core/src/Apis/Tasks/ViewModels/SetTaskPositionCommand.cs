/*
 * Carries an id with the latitude and longitude to set.
 */
using System;

namespace Pelrolia.Field.Core.Apis.Tasks.ViewModels;

public class SetTaskPositionCommand
{
    public Guid Id { get; set; }

    public double Latitude { get; set; }

    public double Longitude { get; set; }
}
