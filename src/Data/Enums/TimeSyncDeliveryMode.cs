namespace LORRIVEX.Comms.AccessEngine.Data.Enums
{
    public enum TimeSyncDeliveryMode
    {
        BroadcastWithNtp,
        BroadcastWithCustomTime,
        SyncWithNtp
    }
}
