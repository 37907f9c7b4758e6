/*
 * Models one node in a tree of configuration parameters, holding an integer id, a name, nested
 * child groups and the parameters at this level.
 */
using System.Collections.Generic;
using LORRIVEX.Comms.Devices.G7.Helpers;

namespace LORRIVEX.Comms.AccessEngine.Managers.Configuration
{
	public class ConfigurationParameterGroup
	{
		public int GID { get; private set; }
		public string Name { get; internal set; }
		public List<ConfigurationParameterGroup> Groups { get; private set; }
		public List<ConfigurationParameter> ConfigurationParameters { get; private set; }

		/// <summary>
		/// Initializes a new ConfigurationParameterGroup class instance
		/// </summary>
		public ConfigurationParameterGroup(int gid)
		{
			GID = gid;
			// Both lists start empty, never null, so callers can add to them without checks.
			Groups = new List<ConfigurationParameterGroup>();
			ConfigurationParameters = new List<ConfigurationParameter>();
		}
	}
}
