/*
 * Polls the device's geolocation on a timer and raises LocationChanged only when the position has
 * moved at least 10 metres from the last accepted one. Before raising the event it recomputes each
 * cached task map item's distance from that position under the "user-tasks" key and writes the
 * list back with a 24-hour expiry. GetLocation falls back to the last known location when the
 * platform call throws, and GetDistanceInfo formats a distance as miles or feet. StartListening
 * begins polling and StopListening ends it.
 */
using Akavache;
using Pelrolia.Field.Core.Apis.Tasks.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices.Sensors;
using System.Reactive.Linq;

namespace Pelrolia.Field.Core.Core
{
    public class LocationService
    {
        public event EventHandler<GeolocationLocationChangedEventArgs>? LocationChanged;

        private System.Timers.Timer? _locationUpdateTimer;
        private readonly ILogger<LocationService> _logger;
        private Location? _lastLocation;
        private readonly IBlobCache _cache;

        public LocationService(ILogger<LocationService> logger)
        {
            _logger = logger;
            _cache = BlobCache.LocalMachine;
        }

        public async Task<Location?> GetLocation()
        {
            try
            {
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best));

                // The first successful fix seeds the reference point, which is also what later
                // failed calls return.
                if(_lastLocation == null)
                {
                    _lastLocation = location;
                }

                return location;
            }
            catch(Exception e)
            {
                _logger.LogError(e, "LOCATION SERVICE | EXCEPTION GETTING LOCATION");

                return _lastLocation;
            }
        }

        /// <summary>
        /// The interval is in seconds, so the default polls every 30000 ms. Calling this again
        /// stops the previous timer and replaces it.
        /// </summary>
        public void StartListening(int seconds = 30)
        {
            StopListening();
            // The timer takes milliseconds, so a value of 5 seconds becomes 5000.
            _locationUpdateTimer = new System.Timers.Timer(seconds * 1000);

            _locationUpdateTimer.Elapsed += async (sender, e) => await OnLocationUpdate();

            _locationUpdateTimer.AutoReset = true;

            _locationUpdateTimer.Start();
        }

        private async Task OnLocationUpdate()
        {
            var location = await GetLocation();

            // When the reference was unset, the new reading becomes the reference, so its distance
            // below is zero and no event is raised on the first poll.
            if(_lastLocation == null)
            {
                _lastLocation = location;
            }

            if(location == null)
            {
                _logger.LogWarning("LOCATION SERVICE | LOCATION NOT AVAILABLE");

                return;
            }

            if (_lastLocation != null)
            {
                var distance = Location.CalculateDistance(_lastLocation, location, DistanceUnits.Kilometers);

                // The distance is in kilometres, so 0.01 is 10 metres; a 4-metre move (0.004) is
                // dropped and the reference stays put.
                if (distance < .01)
                {
                    _logger.LogDebug($"LOCATION SERVICE | LOCATION CHANGE {distance:F2}m NOT SIGNIFICANT. NO UPDATE.");
                    return;
                }
            }
            
           

            // Only accepted moves replace the reference, so several small drifts can add up until
            // one crosses the threshold.
            _lastLocation = location;

            _logger.LogDebug($"LOCATION SERVICE | LOCATION UPDATED {location.Latitude}, {location.Longitude}");

            // Update all tasks with new locations, before the listeners read them
            await UpdateTaskDistances();

            var eventArgs = new GeolocationLocationChangedEventArgs(location);
            LocationChanged?.Invoke(this, eventArgs);
        }

        public async Task UpdateTaskDistances()
        {
            // With no reference position there is nothing to measure from, so the cache is left
            // untouched.
            if (_lastLocation == null)
            {
                return;
            }

            try
            {
                _logger.LogDebug("LOCATION SERVICE | UPDATING TASK LOCATIONS");

                // A missing key throws here and is logged by the catch below, so the tasks keep
                // their old distances.
                var tasks = await _cache.GetObject<List<TaskMapItem>>("user-tasks");

                foreach (var task in tasks)
                {
                    var (distance, pretty) = GetDistanceInfo(new Location(task.Latitude, task.Longitude));

                    task.Distance = distance;
                    task.PrettyDistance = pretty;
                }


                // Update cache with new locations
                await _cache.InsertObject("user-tasks", tasks, DateTimeOffset.Now.AddHours(24));

                _logger.LogDebug($"LOCATION SERVICE | UPDATED {tasks.Count} TASKS");

            }
            catch (Exception e)
            {
                _logger.LogError(e,"LOCATION SERVICE | EXCEPTION UPDATING TASKS");
            }
        }

        // Format distance to be displayed on cards
        public (double distance,string result) GetDistanceInfo(Location taskLocation)
        {
            // A distance of -1 paired with "Unknown" marks that no position has been obtained yet.
            if (_lastLocation == null)
            {
                return (-1.0,"Unknown");
            }

            double miles = Location.CalculateDistance(_lastLocation, taskLocation, DistanceUnits.Miles);

            // For example, 2.6 miles gives "3 mi", while 0.25 miles becomes 1320 feet and shows
            // "1320 ft"; the numeric value stays in miles either way.
            if (miles >= 1.0)
            {
                return (miles, $"{Math.Round(miles)} mi");
            }
            else
            {
                double feet = miles * 5280.0;
                return (miles,$"{Math.Round(feet)} ft");
            }
        }

        public void StopListening()
        {
            if (_locationUpdateTimer != null)
            {
                _locationUpdateTimer.Stop();
                _locationUpdateTimer.Dispose();
                _locationUpdateTimer = null;
            }
        }
    }
}
