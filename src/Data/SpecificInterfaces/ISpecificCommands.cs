namespace LORRIVEX.Comms.AccessEngine.Data.SpecificInterfaces
{
    /// <summary>
    /// Marks the classes that hold a device family's engine-side handlers and commands.
    /// </summary>
    public interface ISpecificCommands
    {
    }
}
