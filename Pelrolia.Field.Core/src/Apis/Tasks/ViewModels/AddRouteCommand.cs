/*
 * Carries an id together with one timestamped latitude and longitude point.
 */
using System;

namespace Pelrolia.Field.Core.Apis.Tasks.ViewModels;

public class AddRouteCommand
{
    public Guid Id { get; set; }
    public DateTimeOffset Timestamp { get; set; }

    public double Latitude { get; set; }

    public double Longitude { get; set; }
}
