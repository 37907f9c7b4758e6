/*
 * Telnet command byte values; each negotiation command follows the InterpretAsCommand byte, 255.
 */
namespace LORRIVEX.Comms.AccessEngine.Telnet
{
    internal enum Commands
    {
        Will = 251,
        Wont = 252,
        Do = 253,
        Dont = 254,
        InterpretAsCommand = 255,
    }
}
