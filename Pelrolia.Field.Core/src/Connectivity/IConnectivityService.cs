/*
 * Tracks network state and data sync: connectivity and sync-state events, a sync trigger with
 * progress messages, and switches for forced offline and spotty-service modes.
 */
using System;
namespace Pelrolia.Field.Core.Connectivity
{
    public interface IConnectivityService
    {
	    bool IsConnected();
        event EventHandler ConnectivityChanged;
        bool IsSyncing { get; set; }
        bool InForcedOfflineMode { get; set; }
        event EventHandler SynchingChanged;
        event EventHandler SyncUpdated;
        void Initialize();
        Task Sync();
        void UpdateSync(string message);
        void SetToSpottyServiceMode();
        void ResetSpottyServiceMode();
        void SetToOfflineMode();
        void ResetOfflineMode();
        bool HasNetwork();
    }
}
