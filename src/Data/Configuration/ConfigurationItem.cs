using System.Collections.Generic;

namespace LORRIVEX.Comms.AccessEngine.Data.Configuration
{
    /// <summary>
    /// One node of a device configuration tree: a group holds SubItems, a field holds Value and
    /// the limits the device reported for it. Callers edit Value and hand the tree back.
    /// </summary>
    public class ConfigurationItem
    {
        public string Name { get; set; }
        public ConfigurationItem Parent { get; set; }
        public bool IsGroup { get; set; }
        public List<ConfigurationItem> SubItems { get; set; }
        public string Value { get; set; }
        public string ValueType { get; set; }
        public string DefaultValue { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public int? MinLength { get; set; }
        public int? MaxLength { get; set; }
        public string ListOfPossibleValues { get; set; }
        public bool? IsReadOnly { get; set; }
    }
}
