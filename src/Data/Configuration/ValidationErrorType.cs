namespace LORRIVEX.Comms.AccessEngine.Data.Configuration
{
    public enum ValidationErrorType
    {
        ItemNotFoundInDevice,
        ReadOnlyValue,
        InvalidValuType,
        InvalidValueRange
    }
}
