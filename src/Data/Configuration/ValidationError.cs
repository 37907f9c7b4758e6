namespace LORRIVEX.Comms.AccessEngine.Data.Configuration
{
    /// <summary>
    /// Why a submitted configuration item was not accepted; the limits are the device's own.
    /// </summary>
    public class ValidationError
    {
        public ValidationError(ConfigurationItem configurationItem)
        {
            ConfigurationItem = configurationItem;
        }

        public ConfigurationItem ConfigurationItem { get; private set; }
        public ValidationErrorType ValidationErrorType { get; internal set; }
        public string Value { get; internal set; }
        public string ExpectedValueType { get; internal set; }
        public string MinValue { get; internal set; }
        public string MaxValue { get; internal set; }
        public int? MinLength { get; internal set; }
        public int? MaxLength { get; internal set; }
    }
}
