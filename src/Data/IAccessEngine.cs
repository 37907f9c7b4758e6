namespace LORRIVEX.Comms.AccessEngine.Data
{
    /// <summary>
    /// Marks the engine that an adapter is handed in Initialize. Implemented by AccessEngine.
    /// </summary>
    public interface IAccessEngine
    {
    }
}
