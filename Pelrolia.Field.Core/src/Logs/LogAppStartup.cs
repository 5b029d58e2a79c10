/*
 * Writes one startup log line, then a second line holding a JSON snapshot of device, app and
 * display details read from the MAUI DeviceInfo, AppInfo and DeviceDisplay APIs. The handler takes
 * no input, keeps no state and completes synchronously.
 */
using System.Text.Json.Serialization;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;

namespace Pelrolia.Field.Core.Logs;

public static class LogAppStartup
{
    public class Request : IRequest
    {
    }

    public class Handler : IRequestHandler<Request>
    {
        private readonly ILogger<Handler> _logger;

        public Handler(ILogger<Handler> logger)
        {
            _logger = logger;
        }

        public Task Handle(Request request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Starting Application");

            // Enum and version values are turned into strings so the JSON shows readable names
            // such as the platform, rather than serialised object shapes.
            var device = new { Name = DeviceInfo.Name, Type = DeviceInfo.DeviceType.ToString(), Idiom = DeviceInfo.Idiom.ToString(), Manufacturer = DeviceInfo.Manufacturer, Model = DeviceInfo.Model, Platform = DeviceInfo.Platform.ToString(), Version = DeviceInfo.Version.ToString(), VersionString = DeviceInfo.VersionString };

            var app = new
            {
                Name = AppInfo.Name,
                Package = AppInfo.PackageName,
                Theme = AppInfo.RequestedTheme.ToString(),
                Version = AppInfo.Version.ToString(),
                VersionString = AppInfo.VersionString,
                BuildString = AppInfo.BuildString,
            };

            // The orientation and rotation enums are kept as they are; Newtonsoft.Json writes them
            // as numbers, unlike the strings in the device and app objects.
            var display = new
            {
                Orientation = DeviceDisplay.MainDisplayInfo.Orientation,
                Rotation = DeviceDisplay.MainDisplayInfo.Rotation,
                Width = DeviceDisplay.MainDisplayInfo.Width,
                Height = DeviceDisplay.MainDisplayInfo.Height,
                Density = DeviceDisplay.MainDisplayInfo.Density,
                RefreshRate = DeviceDisplay.MainDisplayInfo.RefreshRate
            };

            // The three groups are nested under Device, App and Display so the log entry keeps
            // them apart.
            var environment = new { Device = device, App = app, Display = display };

            _logger.LogInformation(JsonConvert.SerializeObject(environment));

            // No work is awaited, so the handler returns MediatR's completed Unit task.
            return Unit.Task;
        }
    }
}
