namespace LORRIVEX.Comms.AccessEngine.Data.Configuration
{
    /// <summary>
    /// Why a configuration item was refused.
    /// </summary>
    public enum ValidationErrorType
    {
        ItemNotFoundInDevice,
        ReadOnlyValue,
        InvalidValuType,
        InvalidValueRange
    }
}
