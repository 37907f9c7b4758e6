/*
 * Telnet option codes named in negotiation; option 3 suppresses go-ahead signals.
 */
namespace LORRIVEX.Comms.AccessEngine.Telnet
{
    internal enum Options
    {
        SuppressGoAhead = 3,
    }
}
