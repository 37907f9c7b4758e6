using System.Collections.Generic;

namespace LORRIVEX.Comms.AccessEngine.Data.Configuration.Results
{
    /// <summary>
    /// Outcome of writing a configuration: success, or the validation errors that blocked it.
    /// </summary>
    public class DeviceConfigurationResult
    {
        public bool IsSuccessfull { get; internal set; }
        public List<ValidationError> Errors { get; internal set; }
    }
}
