// The namespace is imported by Mobile/DeviceInformationMobile.cs and holds no type yet.
namespace LORRIVEX.Comms.AccessEngine.Internal
{
}
