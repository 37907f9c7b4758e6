namespace LORRIVEX.Comms.AccessEngine.Data.Configuration
{
    /// <summary>
    /// A device configuration as read from the device.
    /// </summary>
    public class DeviceConfigurationData
    {
        public ConfigurationItem Configuration { get; internal set; }
    }
}
