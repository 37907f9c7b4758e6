using LORRIVEX.Comms.AccessEngine.Data;

namespace LORRIVEX.Comms.AccessEngine
{
    /// <summary>
    /// Card writers expose no settings through their section; it only remembers its device.
    /// </summary>
    public class CardReaderPropertiesSection : ICardReaderPropertiesSection
    {
        private IDeviceInformation _deviceInformation;

        public CardReaderPropertiesSection(IDeviceInformation deviceInformation)
        {
            _deviceInformation = deviceInformation;
        }
    }
}
