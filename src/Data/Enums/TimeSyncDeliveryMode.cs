namespace LORRIVEX.Comms.AccessEngine.Data.Enums
{
    /// <summary>
    /// How the time signal is delivered: broadcast with NTP or a custom time, or sent to the targets with NTP.
    /// </summary>
    public enum TimeSyncDeliveryMode
    {
        BroadcastWithNtp,
        BroadcastWithCustomTime,
        SyncWithNtp
    }
}
