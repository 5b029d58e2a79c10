/*
 * Decides whether the app should act as online by combining the platform's network access with two
 * user-set flags, spotty service and forced offline, which are persisted in MAUI Preferences. It
 * listens to platform connectivity changes, re-raises them as its own ConnectivityChanged event,
 * and starts a sync through MediatR when the app moves from not connected to connected. Sync wraps
 * the SyncAndResetData command in SynchingChanged notifications, and UpdateSync passes progress
 * messages on to SyncUpdated subscribers. Initialize restores the persisted flags.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Networking;
using MediatR;
using Pelrolia.Field.Core.Sync;

namespace Pelrolia.Field.Core.Connectivity
{
    public class ConnectivityService : IConnectivityService
    {
        public event EventHandler? ConnectivityChanged;
        public event EventHandler? SynchingChanged;
        public event EventHandler? SyncUpdated;

        public bool IsSyncing { get; set; }

        private bool InSpottyService { get; set; } = false;

        public bool InForcedOfflineMode { get; set; }

        /// <summary>
        /// Starts false, so the first connected platform event after construction triggers a sync.
        /// </summary>
        private bool PreviouslyConnected { get; set; }

        private readonly IMediator _mediator;
        private readonly ILogger<ConnectivityService> _logger;

        public ConnectivityService(IMediator mediator, ILogger<ConnectivityService> logger)
        {
            _mediator = mediator;
            _logger = logger;

            Microsoft.Maui.Networking.Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        private async void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
        {
            _logger.LogInformation($"Connectivity Changed to {e.NetworkAccess}");

            if (HasNetwork())
            {
                // Only the in-memory flag is cleared here; the stored preference keeps its value
                // until ResetSpottyServiceMode writes false.
                InSpottyService = false;
            }

            ConnectivityChanged?.Invoke(this, e);

            if (IsConnected() && !PreviouslyConnected)
            {
                await Sync();
            }

            // Recorded after the sync check so that the next event can detect a fresh transition
            // to connected.
            PreviouslyConnected = IsConnected();
        }

        public void Initialize()
        {
            // If reading Preferences throws, the exception is swallowed and both flags keep their
            // current values.
            try
            {
                InSpottyService = Preferences.Get("spotty-service-mode", false);
                InForcedOfflineMode = Preferences.Get("forced-offline-mode", false);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The IsSyncing flag skips overlapping calls, but it is not thread-safe. It is cleared
        /// even when the command throws, so a failed sync does not block the later ones.
        /// </summary>
        public async Task Sync()
        {
            if(IsSyncing)
            {
                return;
            }

            IsSyncing = true;

            SynchingChanged?.Invoke(this, EventArgs.Empty);

            try
            {
                await _mediator.Send(new SyncAndResetData.Command());
            }
            finally
            {
                IsSyncing = false;

                SynchingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void UpdateSync(string message)
        {
            SyncUpdated?.Invoke(this, new SyncUpdatedEventArgs(message));
        }

        public void SetToSpottyServiceMode()
        {
            _logger.LogInformation("Manually Setting Spotty Service Mode, Bad Connectivity");
            InSpottyService = true;

            Preferences.Set("spotty-service-mode", true);
            // Subscribers receive EventArgs.Empty here, not ConnectivityChangedEventArgs, so they
            // cannot rely on the argument type.
            ConnectivityChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ResetSpottyServiceMode()
        {
            // Without any network the spotty flag stays set and nothing is persisted or raised.
            if(HasNetwork())
            {
                _logger.LogInformation("Manually Resetting Spotty Service Mode");
                InSpottyService = false;

                Preferences.Set("spotty-service-mode", false);
                ConnectivityChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetToOfflineMode()
        {
            _logger.LogInformation("User Is Manually Setting Offline Mode");
            InForcedOfflineMode = true;

            Preferences.Set("forced-offline-mode", true);
            ConnectivityChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ResetOfflineMode()
        {
            _logger.LogInformation("User Is Manually Resetting Offline Mode");
            InForcedOfflineMode = false;

            Preferences.Set("forced-offline-mode", false);
            ConnectivityChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool HasNetwork()
        {
            return Microsoft.Maui.Networking.Connectivity.NetworkAccess != NetworkAccess.None;
        }

        public bool IsConnected()
        {
            // For example, with Wi-Fi present but forced offline mode on, this returns false.
            return !InSpottyService && !InForcedOfflineMode && HasNetwork();
        }
    }

    public class SyncUpdatedEventArgs : EventArgs
    {
        public SyncUpdatedEventArgs(string message) { Message = message; }
        public string Message { get; set; }
    }
}
