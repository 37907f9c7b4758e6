using SmartAssembly.Attributes;

namespace LORRIVEX.Comms.AccessEngine.Managers.Configuration
{
    /// <summary>
    /// Provides information about an registered to a port device
    /// </summary>
	[DoNotObfuscateType]
    public class TerminalDevice
    {
        /// <summary>
        /// Gets or sets the identifier of the device.
        /// </summary>
        public int DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the device model.
        /// </summary>
        /// <value>
        /// The device model.
        /// </value>
        public string DeviceModel { get; set; }
    }
}
