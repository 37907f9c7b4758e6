namespace LORRIVEX.Comms.AccessEngine.Locker
{
    /// <summary>
    /// One card's permission for a locker, handed through to a LORRIVEX.Central terminal.
    /// </summary>
    public class CardPermission
    {
    }
}
