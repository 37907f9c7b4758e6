/*
 * Routes start, stop, device-information and fingerprint commands for a device to the terminal
 * that the access engine manages for it. Each public method takes a lock on this section, finds
 * the terminal through TryGetTerminalByDevice, forwards the call and returns the terminal's
 * result. Any exception is stored on the engine as its last command exception, logged and
 * rethrown, including the one thrown for an unmanaged device. Start and Stop also update the
 * device's started flag.
 */
#region Using directives
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.Devices.Access;
using LORRIVEX.Logging;
using System;
#endregion

namespace LORRIVEX.Comms.AccessEngine
{
  public partial class AccessCommandsSection : IAccessCommandsSection
  {
    /// <summary>Start the connection</summary>
    /// <param name="device">The device to work with.</param>
    /// <returns>True if the connection is estiblished.</returns>
    public bool Start(IDeviceInformation device)
    {
      // Stays false unless a terminal is found and its Start reports success.
      bool result = false;

      // The lock is on this section object rather than on a terminal, so it serializes every
      // command issued through it, even commands for different devices.
      lock (this)
      {
        try
        {

          Terminal terminal;

          // If the engine does not manage the device, no terminal comes back and the else branch
          // runs.
          if (TryGetTerminalByDevice(device, out terminal))
          {
            result = terminal.Start();

            // The started flag is set only on success, so a false from terminal.Start leaves the
            // flag unchanged. The device must be a DeviceInformation instance: otherwise the cast
            // gives null, and the assignment throws into the catch below.
            if (result)
            {
              (device as DeviceInformation).WasDeviceStarted = true;
            }
          }
          else
          {
            // This is thrown inside the try, so it also passes through the catch and is recorded
            // and logged before it reaches the caller.
            throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
          }

        }
        catch (Exception ex)
        {
          // Storing the exception on the shared engine lets callers read the most recent failure
          // later. Each failure from any method here replaces the previous one.
          AccessEngine.Instance.LastCommandException = ex;
          ApplicationLogger.LogError("", ex);
          throw ex;
        }

      }

      return result;
    }

    /// <summary>Disable the device and end the connection.</summary>
    /// <param name="device">The device to work with.</param>
    /// <returns>True if the connection is ended.</returns>
    public bool Stop(IDeviceInformation device)
    {
      bool result = false;

      lock (this)
      {
        try
        {

          Terminal terminal;

          if (TryGetTerminalByDevice(device, out terminal))
          {
            // Unlike Start, Stop clears the started flag below whatever terminal.Stop returns. A
            // device therefore counts as not started even when the terminal reports that ending
            // the connection failed.
            result = terminal.Stop();

            (device as DeviceInformation).WasDeviceStarted = false;
          }
          else
          {
            throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
          }

        }
        catch (Exception ex)
        {
          AccessEngine.Instance.LastCommandException = ex;
          ApplicationLogger.LogError("", ex);
          throw ex;
        }
      }

      return result;
    }

    /// <summary>Gets the information of the device.</summary>
    public void GetDeviceInformation(IDeviceInformation device)
    {
      lock (this)
      {
        try
        {
          Terminal terminal;

          if (TryGetTerminalByDevice(device, out terminal))
          {
            // The terminal call's outcome is not passed back, so a caller learns of a problem only
            // through an exception.
            terminal.GetDeviceInformation();
          }
          else
          {
            throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
          }
        }
        catch (Exception ex)
        {
          AccessEngine.Instance.LastCommandException = ex;
          ApplicationLogger.LogError("", ex);
          throw ex;
        }
      }
    }

    public FingerprintDatabaseClearResultState ClearOrInitializeFingerprintDatabase(IDeviceInformation device)
    {
      FingerprintDatabaseClearResultState result = (FingerprintDatabaseClearResultState)254;

      lock (this)
      {
        try
        {

          Terminal terminal;

          if (TryGetTerminalByDevice(device, out terminal))
          {
            // The terminal's result state is returned unchanged. Every path that reaches the
            // return passes through this assignment, because the other branch throws.
            result = terminal.ClearOrInitializeFingerprintDatabase();
          }
          else
          {
            throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
          }

        }
        catch (Exception ex)
        {
          AccessEngine.Instance.LastCommandException = ex;
          ApplicationLogger.LogError("", ex);
          throw ex;
        }
      }

      return result;
    }

    /// <summary>Updates the fingerprints of the user with the specified universal ID.</summary>
    /// <param name="device">The device to work with.</param>
    /// <param name="personalID">The person whose fingers are being updated.</param>
    /// <param name="fiuTemplate1">The first fingerprint in base 64.</param>
    /// <param name="fiuTemplate2">The second fingerprint in base 64.</param>
    /// <param name="fiuTemplate3">The third fingerprint in base 64.</param>
    /// <param name="fiuTemplate4">The fourth fingerprint in base 64.</param>
    public FingerprintUpdateResultState FingerprintUpdate(IDeviceInformation device, string personalID, string fiuTemplate1, string fiuTemplate2, string fiuTemplate3, string fiuTemplate4)
    {
      FingerprintUpdateResultState result = (FingerprintUpdateResultState)254;

      lock (this)
      {
        try
        {

          Terminal terminal;

          if (TryGetTerminalByDevice(device, out terminal))
          {
            // The ID and the four template strings are forwarded as given, and their content is
            // not checked at this level.
            result = terminal.FingerprintUpdate(personalID, fiuTemplate1, fiuTemplate2, fiuTemplate3, fiuTemplate4);
          }
          else
          {
            throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
          }

        }
        catch (Exception ex)
        {
          AccessEngine.Instance.LastCommandException = ex;
          ApplicationLogger.LogError("", ex);
          throw ex;
        }
      }

      return result;
    }

    /// <summary>Deletes the person with the ID matching the parameter.</summary>
    /// <param name="device">The device to work with.</param>
    /// <param name="personalID">The person id.</param>
    public FingerprintDeletePersonResultState FingerprintDeletePerson(IDeviceInformation device, string personalID)
    {
      FingerprintDeletePersonResultState result = (FingerprintDeletePersonResultState)254;

      lock (this)
      {
        try
        {

          Terminal terminal;

          if (TryGetTerminalByDevice(device, out terminal))
          {
            result = terminal.FingerprintDeletePerson(personalID);
          }
          else
          {
            throw new ArgumentException("The provided device could not be found in the list of managed devices.", "device");
          }

        }
        catch (Exception ex)
        {
          AccessEngine.Instance.LastCommandException = ex;
          ApplicationLogger.LogError("", ex);
          throw ex;
        }
      }

      return result;
    }

    /// <summary>
    /// A lookup helper shared by every command here. A null terminal from the engine is what marks
    /// a device as unmanaged.
    /// </summary>
    private bool TryGetTerminalByDevice(IDeviceInformation device, out Terminal terminal)
    {
      terminal = null;

      terminal = AccessEngine.Instance.GetAccessTerminal(device);

      // Returns true exactly when the engine produced a terminal, so after a true result callers
      // can rely on terminal being non-null.
      return terminal != null;
    }
  }

}
