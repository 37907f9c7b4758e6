// Stand-in for the plain data types of the outside LORRIVEX.Comms.Data library that the funline
// commands take; it is not that library. Settable data, no logic beyond folding two flags.

namespace LORRIVEX.Comms.Data
{
    public class GrantStatus
    {
        public bool AccessGranted { get; set; }

        public bool DoNotOpenGate { get; set; }

        public static GrantStatus GrantAccess(bool grantAccess, bool doNotOpenGate)
        {
            return new GrantStatus() { AccessGranted = grantAccess, DoNotOpenGate = doNotOpenGate };
        }

        public override string ToString()
        {
            return string.Format("GrantStatus({0},{1})", AccessGranted, DoNotOpenGate);
        }
    }

    public class UserGroupAccess
    {
    }

    public class PriceStructure
    {
    }

    public enum CenterStatus
    {
    }

    public enum LockMode
    {
    }
}
