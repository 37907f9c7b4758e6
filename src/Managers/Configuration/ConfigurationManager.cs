/*
 * Reads and writes a device's configuration as a tree of ConfigurationItem objects, choosing one
 * of two paths by device type. For writer devices it talks over G7 communication: the flat
 * parameter list is folded into groups by each parameter's GID path, the groups are named, and the
 * tree is converted into items; a save maps the items back onto the device's parameters by name
 * and writes them all at once. Every other device goes through an NTGConfigurator that exchanges
 * XML: each element becomes a group or a field item, and a save re-reads the current XML, checks
 * each changed value against that XML's own attributes, and sends the edited XML only when no
 * validation error was found. Each public call opens its own connection and closes it before
 * returning, and the only state kept between calls is the fixed list of model substrings filled in
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;
using LORRIVEX.Comms.AccessEngine.Data;
using LORRIVEX.Comms.AccessEngine.Data.Configuration;
using LORRIVEX.Comms.DeviceConfiguration;
using LORRIVEX.Comms.DeviceConfiguration.Configurators;
using LORRIVEX.Comms.DeviceConfiguration.G7ConfigParameter;
using LORRIVEX.Comms.Devices;
using LORRIVEX.Comms.Devices.G7.Communication;
using LORRIVEX.Comms.Devices.G7.Helpers;
using LORRIVEX.Comms.Devices.G7.Interfaces;
using LORRIVEX.Comms.Devices.NTG.Business;
using LORRIVEX.Comms.DeviceScanner;
using LORRIVEX.Comms.DeviceConfiguration.Schema;
using LORRIVEX.Utils;
using LORRIVEX.Utils.ConfigManager2;
using LORRIVEX.Logging;

namespace LORRIVEX.Comms.AccessEngine.Managers.Configuration
{
    /// <summary>
    /// Has no per-device state, so one instance can serve any number of devices, one call at a time
    /// or interleaved.
    /// </summary>
    public class ConfigurationManager
    {
        /// <summary>
        /// Pairs the XML read from a device with the configurator that read it, so that
        /// SetDeviceConfiguration can send the edited XML back through that same configurator.
        /// </summary>
        private class DeviceConfigurationData
        {
            public string ConfigurationXml { get; set; }
            public NTGConfigurator NTGConfigurator { get; set; }
        }

        /// <summary>
        /// Holds lowercase substrings matched against a normalized device model in
        /// SupportsTransactionNumber. Because the normalized model has no spaces, no underscores
        /// and no capitals, an entry containing any of these could never match.
        /// </summary>
        private List<string> _supportedDevicesTransactionNumber;

        /// <summary>
        /// Fills the model list once. The list is never changed afterwards.
        /// </summary>
        public ConfigurationManager()
        {
            _supportedDevicesTransactionNumber = new List<string>();
            _supportedDevicesTransactionNumber.Add("p.timest290");
            _supportedDevicesTransactionNumber.Add("6200");
            _supportedDevicesTransactionNumber.Add("6300");
            _supportedDevicesTransactionNumber.Add("6500");
            _supportedDevicesTransactionNumber.Add("ptime");
            _supportedDevicesTransactionNumber.Add("return");
        }

        /// <summary>
        /// Returns the root item of the device's configuration tree. Writer devices are read
        /// through G7 communication. All others are read as XML, and every element becomes an item
        /// with no parent above the root.
        /// </summary>
        public ConfigurationItem GetDeviceConfiguration(IDeviceInformation device,ushort? configurationPortNumber)
        {
            ConfigurationItem configuration;

            // The branch is chosen by DeviceType here, while InternalGetDeviceConfigurationData
            // chooses its connection by which device extension is set.
            if (device.DeviceType == ManagedDeviceType.ExternalwriterLORRIVEX)
            {
                configuration = InternalGetNetWriterConfiguration(device,configurationPortNumber);
            }
            else
            {
                string configurationXml = InternalGetDeviceConfigurationXml(device, configurationPortNumber);
                XmlDocument xmlDoc = new XmlDocument();
                // LoadXml throws on malformed XML, and that exception reaches the caller
                // unwrapped.
                xmlDoc.LoadXml(configurationXml);
                configuration = CreateConfigurationItemFromXmlNode(xmlDoc.DocumentElement, null);
            }
            return configuration;
        }

        /// <summary>
        /// Writes an edited tree back to the device and returns the validation errors found. An
        /// empty list means the values were accepted. Any failure, including the ones raised inside
        /// this method, reaches the caller as an Exception wrapping the original one.
        /// </summary>
        public List<ValidationError> SetDeviceConfiguration(IDeviceInformation device, ushort? configurationPortNumber, ConfigurationItem configuration)
        {
            List<ValidationError> validationErrors = new List<ValidationError>();

            try
            {
                if (device.DeviceType == ManagedDeviceType.ExternalwriterLORRIVEX)
                {
                    // The writer path adds nothing to the list. It reports problems only by
                    // throwing.
                    InternalSetNetWriterConfiguration(device, configurationPortNumber, configuration);
                }
                else
                {
                    // Rebuilds the Parent links from the root down, with the root's parent set to
                    // null, so that every sub-item points at the item that holds it before the
                    // tree is merged into the XML.
                    SetConfigurationItemParent(configuration, null);

                    // Reads the device's current XML afresh rather than reusing an earlier read.
                    // This way the validation rules come from what the device reports now.
                    DeviceConfigurationData configData = InternalGetDeviceConfigurationData(device, configurationPortNumber);
                    ApplicationLogger.LogInformation("Saving Device Information");
                    string writeConfigurationXml = CreateModifiedConfigurationXml(configData.ConfigurationXml, configuration, validationErrors);
                    // A single validation error blocks the whole save. Nothing is sent, and the
                    // caller gets the errors back instead of an exception. A null configurator
                    // would skip the save as well.
                    if (configData.NTGConfigurator != null && (validationErrors.Count == 0))
                    {
                        if (!configData.NTGConfigurator.SaveConfiguration(writeConfigurationXml))
                        {
                            throw new Exception("Error sending configuration to terminal");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("error saving configuration to device", ex);
            }
            return validationErrors;
        }

        /// <summary>
        /// Builds an item from an XML node and, for a group, recurses into every child node. Only
        /// TYPE="FIELD" marks a leaf, so a node with any other TYPE, or with none, becomes a group.
        /// </summary>
        private ConfigurationItem CreateConfigurationItemFromXmlNode(XmlNode node, ConfigurationItem parent)
        {
            ConfigurationItem configurationItem = null;
            string type = GetAttributeValue(node, "TYPE");
            string dataType = GetAttributeValue(node, "DATATYPE");
            string minValue = GetAttributeValue(node, "MINVALUE");
            string maxValue = GetAttributeValue(node, "MAXVALUE");
            int minLen = 0;
            int maxLen = 0;
            // Only TEXT fields read MINVALUE and MAXVALUE as lengths. Other data types keep them
            // as value strings for ValidateValueRange to parse later.
            bool isValueString = dataType == "TEXT";
            string readonlyValue = GetAttributeValue(node, "READONLY");
            // DecodeName undoes XmlConvert name escaping, so "My_x0020_Name" becomes "My Name".
            // FillConfigurationXmlNode decodes in the same way, so names match in both directions.
            string name = XmlConvert.DecodeName(node.Name);
            if (isValueString)
            {
                // If the attribute is missing or not a number, TryParse leaves the length at 0. A
                // MaxLength of 0 is later read as "no upper limit".
                int.TryParse(minValue, out minLen);
                int.TryParse(maxValue, out maxLen);
            }

            if (type == "FIELD")
            {
                string valueList = GetAttributeValue(node, "VALUESLIST");
                if (!string.IsNullOrWhiteSpace(valueList))
                {
                    //value list in the xml is CSV with # as separator
                    valueList = valueList.Replace('#', ',');
                }
                // If READONLY is present it must be "true" or "false" in any letter case, or
                // bool.Parse throws. The field's current value is the node's inner text.
                configurationItem = new ConfigurationItem
                {
                    Name = name,
                    Parent = parent,
                    IsGroup = false,
                    MinValue = isValueString ? null:minValue,
                    MaxValue = isValueString ? null:maxValue,
                    MinLength = isValueString ? minLen : (int?)null,
                    MaxLength = isValueString ? maxLen : (int?)null,
                    DefaultValue = GetAttributeValue(node, "DEFAULTVALUE"),
                    ValueType = GetAttributeValue(node, "DATATYPE"),
                    ListOfPossibleValues = valueList,
                    IsReadOnly = (readonlyValue != null) ? bool.Parse(readonlyValue) : false,
                    Value = node.InnerText
                };
            }
            else
            {
                configurationItem = new ConfigurationItem
                {
                    Name = name,
                    Parent = parent,
                    IsGroup = true
                };

                // Children are added in document order. SubItems stays null for a group element
                // that has no child nodes.
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    var subItem = CreateConfigurationItemFromXmlNode(childNode, configurationItem);
                    if (configurationItem.SubItems == null)
                    {
                        configurationItem.SubItems = new List<ConfigurationItem>();
                    }
                    configurationItem.SubItems.Add(subItem);
                }
            }

            return configurationItem;
        }

        /// <summary>
        /// Returns null when the attribute is absent, which callers treat as "not set".
        /// </summary>
        private string GetAttributeValue(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute == null)
                return null;
            return attribute.Value;
        }

        /// <summary>
        /// Walks the whole tree depth first and sets each item's Parent to the item one level above
        /// it.
        /// </summary>
        private void SetConfigurationItemParent(ConfigurationItem configurationItem, ConfigurationItem parent)
        {
            configurationItem.Parent = parent;
            if (configurationItem.SubItems != null)
            {
                foreach (ConfigurationItem subItem in configurationItem.SubItems)
                {
                    SetConfigurationItemParent(subItem, configurationItem);
                }
            }
        }

        /// <summary>
        /// Loads the device's current XML, writes the accepted values into it in place, and returns
        /// the resulting text. Values that fail validation keep the text the device sent.
        /// </summary>
        private string CreateModifiedConfigurationXml(string configurationXml, ConfigurationItem configurationItem, List<ValidationError> validationErrors)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(configurationXml);
            FillConfigurationXmlNode(xmlDoc.DocumentElement, configurationItem, validationErrors);
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Walks the XML and the item tree side by side. Groups are matched child by child on the
        /// decoded name, and leaves are compared and then checked.
        /// </summary>
        private void FillConfigurationXmlNode(XmlNode node, ConfigurationItem configurationItem, List<ValidationError> validationErrors)
        {
            if (configurationItem.IsGroup)
            {
                // If either side has no children, nothing below this group is checked, and no
                // error is reported for it.
                if (node.ChildNodes != null && configurationItem.SubItems != null)
                {
                    List<ConfigurationItem> usedItems = new List<ConfigurationItem>();
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        // SingleOrDefault throws if two sub-items share a name. If a sub-item has
                        // no XML node by that name, it stays unused and is reported below.
                        ConfigurationItem childConfigItem = configurationItem.SubItems.SingleOrDefault(x => x.Name == XmlConvert.DecodeName(childNode.Name));
                        if (childConfigItem != null)
                        {
                            FillConfigurationXmlNode(childNode, childConfigItem, validationErrors);
                            usedItems.Add(childConfigItem);
                        }
                    }
                    // Any sub-item that matched no XML child gets ItemNotFoundInDevice. XML
                    // children that have no item are left unchanged.
                    foreach (ConfigurationItem invalidItem in configurationItem.SubItems.Where(x => !usedItems.Contains(x)))
                    {
                        validationErrors.Add(new ValidationError(invalidItem) { ValidationErrorType = ValidationErrorType.ItemNotFoundInDevice });
                    }
                }
            }
            else
            {
                // The comparison is ordinal, so "True" against "true" counts as a change.
                // Unchanged values are never checked, even if they would fail validation.
                if (!node.InnerText.Equals(configurationItem.Value, StringComparison.Ordinal))
                {
                    //The user did change the value, so validate it
                    var existingConfigItem = CreateConfigurationItemFromXmlNode(node, null);
                    // Both checks still run for a read-only field. A changed read-only value with
                    // a bad type can therefore add two errors for the same item.
                    if (existingConfigItem.IsReadOnly != null && existingConfigItem.IsReadOnly == true)
                    {
                        //Read-only value was changed
                        validationErrors.Add(new ValidationError(configurationItem) { ValidationErrorType = ValidationErrorType.ReadOnlyValue });
                    }
                    // The type and range check also uses the device node's attributes, not the
                    // limits carried on the edited item.
                    var error = ValidateValue(node, configurationItem, validationErrors);
                    if (error != null)
                    {
                        validationErrors.Add(error);
                    }
                    else
                    {
                        node.InnerText = configurationItem.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the new value against the DATATYPE, range and length limits of the existing node,
        /// and returns one error or null. A data type not named in the switch, or a missing
        /// DATATYPE, gives no error, so any value is accepted.
        /// </summary>
        private ValidationError ValidateValue(XmlNode existingConfigurationItemNode, ConfigurationItem newConfigurationItem, List<ValidationError> validationErrors)
        {
            ValidationError error = null;
            ConfigurationItem configItem = CreateConfigurationItemFromXmlNode(existingConfigurationItemNode, null);
            bool couldParseValue = false;
            // Both candidate errors are built up front. Each case fills in the expected type or
            // the limits on whichever one it returns.
            ValidationError validationValueTypeError = new ValidationError(newConfigurationItem) { ValidationErrorType = ValidationErrorType.InvalidValuType, Value = newConfigurationItem.Value };
            ValidationError validationValueRangeError = new ValidationError(newConfigurationItem) { ValidationErrorType = ValidationErrorType.InvalidValueRange, Value = newConfigurationItem.Value };

            switch (configItem.ValueType)
            {
                case "UINTEGER":
                    uint uintValue;
                    // uint.TryParse rejects negatives and values above 4294967295, so those give a
                    // type error rather than a range error.
                    if (uint.TryParse(newConfigurationItem.Value, out uintValue))
                    {
                        if (!ValidateValueRange(configItem, uintValue))
                        {
                            // The limits are copied as the strings found in the XML, and are null
                            // when the XML had none.
                            validationValueRangeError.MinValue = configItem.MinValue;
                            validationValueRangeError.MaxValue = configItem.MaxValue;
                            error = validationValueRangeError;
                        }
                    }
                    else
                    {
                        validationValueTypeError.ExpectedValueType = DataTypes.UINTEGER.ToString();
                        error = validationValueTypeError;
                    }
                    break;
                case "BOOLEAN":
                    bool boolValue;
                    if (!bool.TryParse(newConfigurationItem.Value, out boolValue))
                    {
                        validationValueTypeError.ExpectedValueType = DataTypes.BOOLEAN.ToString();
                        error = validationValueTypeError;
                    }
                    break;
                case "DATE":
                    DateTime dateValue;
                    if (!DateTime.TryParse(newConfigurationItem.Value, out dateValue))
                    {
                        validationValueTypeError.ExpectedValueType = DataTypes.DATE.ToString();
                        error = validationValueTypeError;
                    }
                    break;
                case "IPADDRESS":
                    IPAddress ipValue;
                    if (!IPAddress.TryParse(newConfigurationItem.Value, out ipValue))
                    {
                        validationValueTypeError.ExpectedValueType = DataTypes.IPADDRESS.ToString();
                        error = validationValueTypeError;
                    }
                    break;
                // decimal.TryParse uses the current culture, so the accepted decimal separator
                // depends on the culture of the machine running this code.
                case "DECIMAL":
                    decimal decimalValue;
                    if (decimal.TryParse(newConfigurationItem.Value, out decimalValue))
                    {
                        if (!ValidateValueRange(configItem, decimalValue))
                        {
                            validationValueRangeError.MinValue = configItem.MinValue;
                            validationValueRangeError.MaxValue = configItem.MaxValue;
                            error = validationValueRangeError;
                        }
                    }
                    else
                    {
                        validationValueTypeError.ExpectedValueType = DataTypes.DECIMAL.ToString();
                        error = validationValueTypeError;
                    }
                    break;
                case "BYTE":
                    byte byteValue;
                    // A byte accepts only 0 to 255. For example, "300" fails to parse and gives a
                    // type error, not a range error.
                    if (byte.TryParse(newConfigurationItem.Value, out byteValue))
                    {
                        if (!ValidateValueRange(configItem, byteValue))
                        {
                            validationValueRangeError.MinValue = configItem.MinValue;
                            validationValueRangeError.MaxValue = configItem.MaxValue;
                            error = validationValueRangeError;
                        }
                    }
                    else
                    {
                        validationValueTypeError.ExpectedValueType = DataTypes.BYTE.ToString();
                        error = validationValueTypeError;
                    }
                    break;
                case "WORD":
                    ushort wordValue;
                    if (ushort.TryParse(newConfigurationItem.Value, out wordValue))
                    {
                        if (!ValidateValueRange(configItem, wordValue))
                        {
                            validationValueRangeError.MinValue = configItem.MinValue;
                            validationValueRangeError.MaxValue = configItem.MaxValue;
                            error = validationValueRangeError;
                        }
                    }
                    else
                    {
                        validationValueTypeError.ExpectedValueType = DataTypes.WORD.ToString();
                        error = validationValueTypeError;
                    }
                    break;
                case "INTEGER":
                    int intValue;
                    if (int.TryParse(newConfigurationItem.Value, out intValue))
                    {
                        if (!ValidateValueRange(configItem, intValue))
                        {
                            validationValueRangeError.MinValue = configItem.MinValue;
                            validationValueRangeError.MaxValue = configItem.MaxValue;
                            error = validationValueRangeError;
                        }
                    }
                    else
                    {
                        validationValueTypeError.ExpectedValueType = DataTypes.INTEGER.ToString();
                        error = validationValueTypeError;
                    }
                    break;
                case "TIME":
                    TimeSpan timeValue;
                    DateTime time;
                    // Both parses must succeed. For example, "12:30" passes both. A text that only
                    // TimeSpan accepts, such as "1.02:00:00", fails DateTime parsing and is
                    // rejected.
                    if (TimeSpan.TryParse(newConfigurationItem.Value, out timeValue))
                    {
                        if (!DateTime.TryParse(newConfigurationItem.Value, out time))
                        {
                            validationValueTypeError.ExpectedValueType = DataTypes.TIME.ToString();
                            error = validationValueTypeError;
                        }
                    }
                    else
                    {
                        validationValueTypeError.ExpectedValueType = DataTypes.TIME.ToString();
                        error = validationValueTypeError;
                    }
                    break;
                case "SECS_SINCE":
                    DateTime secsSinceValue;
                    if (!DateTime.TryParse(newConfigurationItem.Value, out secsSinceValue))
                    {
                        validationValueTypeError.ExpectedValueType = DataTypes.SECS_SINCE.ToString();
                        error = validationValueTypeError;
                    }
                    break;
                case "DAYS_SINCE":
                    DateTime dateSinceValue;
                    if (!DateTime.TryParse(newConfigurationItem.Value, out dateSinceValue))
                    {
                        validationValueTypeError.ExpectedValueType = DataTypes.DAYS_SINCE.ToString();
                        error = validationValueTypeError;
                    }
                    break;
                case "DATETIME":
                    DateTime dateTimeValue;
                    if (!DateTime.TryParse(newConfigurationItem.Value, out dateTimeValue))
                    {
                        // DATETIME reports DATE as its expected type.
                        validationValueTypeError.ExpectedValueType = DataTypes.DATE.ToString();
                        error = validationValueTypeError;
                    }
                    break;
                case "COLOR":
                    // A comma means the value is RGB. For example, "255,128,0" passes. "255,300,0"
                    // fails because 300 is not a byte, and "1,2" fails because it has only two
                    // parts.
                    if (newConfigurationItem.Value.Contains(","))
                    {
                        //value is RGB
                        byte rgbValue;
                        string[] rgbParts = newConfigurationItem.Value.Split(',');
                        if (rgbParts.Length == 3)
                        {
                            couldParseValue = rgbParts.All(x => byte.TryParse(x, out rgbValue));
                        }
                    }
                    else
                    {
                        //value is a numeric color code
                        int colorValue;
                        // Without a comma the value must fit in an int. For example, "16711680"
                        // passes.
                        couldParseValue = int.TryParse(newConfigurationItem.Value, out colorValue);
                    }
                    if (!couldParseValue)
                    {
                        validationValueTypeError.ExpectedValueType = DataTypes.COLOR.ToString();
                        error = validationValueTypeError;
                    }
                    break;
                case "TEXT":
                    // A TEXT value is checked only against its length limits, never against its
                    // content.
                    if (!ValidateValueRange(configItem, newConfigurationItem.Value))
                    {
                        validationValueRangeError.MinLength = configItem.MinLength;
                        validationValueRangeError.MaxLength = configItem.MaxLength;
                        error = validationValueRangeError;
                    }
                    break;
            }

            return error;
        }

        /// <summary>
        /// Returns false when a number is outside the limits of the old item, or when a string's
        /// length is outside them. The old item's MinValue and MaxValue are parsed as decimals, and
        /// every integer type is widened to decimal so that a single comparison covers them all.
        /// </summary>
        private bool ValidateValueRange(ConfigurationItem oldConfigurationItem, object value)
        {
            bool result = true;
            // Only one of these casts succeeds for a given boxed value. The others stay null.
            uint? uintValue = value as uint?;
            string strValue = value as string;
            decimal? decimalValue = value as decimal?;
            ushort? wordValue = value as ushort?;
            int? intValue = value as int?;
            byte? byteValue = value as byte?;

            decimal? minValue;
            decimal? maxValue;

            decimal number;
            // If the minimum is missing or unparsable it becomes 0. For example, an INTEGER value
            // of -5 on a node without MINVALUE fails, because -5 is below 0.
            if (decimal.TryParse(oldConfigurationItem.MinValue, out number))
            {
                minValue = number;
            }
            else
            {
                //if the old value had no minimum value, then the minimum is zero
                minValue = 0;
            }

            // If the maximum is missing it becomes decimal.MaxValue, so no value can exceed it.
            if (decimal.TryParse(oldConfigurationItem.MaxValue, out number))
            {
                maxValue = number;
            }
            else
            {
                //if the old value had no maximum value, then it is valid for any amount
                maxValue = decimal.MaxValue;
            }

            // Widening to decimal is exact for all four integer types. For example, a WORD value
            // of 150 with MINVALUE "10" and MAXVALUE "100" becomes 150m, exceeds 100 and returns
            // false.
            if (uintValue.HasValue)
            {
                decimalValue = uintValue;
            }
            else if (wordValue.HasValue)
            {
                decimalValue = wordValue;
            }
            else if (intValue.HasValue)
            {
                decimalValue = intValue;
            }
            else if (byteValue.HasValue)
            {
                decimalValue = byteValue;
            }

            // Both bounds always have a value at this point, because the defaults above fill them
            // in.
            if (decimalValue.HasValue)
			{
                if (minValue.HasValue)
                {
                    if (decimalValue.Value < minValue.Value)
                    {
                        result = false;
                    }
                }
                if (maxValue.HasValue)
                {
                    if (decimalValue.Value > maxValue.Value)
                    {
                        result = false;
                    }
                }
			}
			else if (strValue != null)
			{
				// The length checks use the limits that were parsed from TEXT fields. For example,
				// with MINVALUE "2" and MAXVALUE "8", "a" is too short and "abcdefghi" is too
				// long.
				if (oldConfigurationItem.MinLength.HasValue)
                {
                    if (strValue.Length < (oldConfigurationItem.MinLength.Value))
                    {
                        result = false;
                    }
                }
                if (oldConfigurationItem.MaxLength.HasValue)
                {
                    int maxLen = oldConfigurationItem.MaxLength.Value;
                    // A MaxLength of 0 means "no upper limit", and that is also the value a
                    // missing MAXVALUE produces for TEXT.
                    if (maxLen > 0)
                    {
                        if (strValue.Length > maxLen)
                        {
                            result = false;
                        }
                    }
                }
			}
            return result;
        }

        /// <summary>
        /// Returns true when the normalized model contains any entry of the list. A null model
        /// returns false.
        /// </summary>
        private bool SupportsTransactionNumber(string deviceModel)
        {
            bool result = false;
            if (deviceModel != null)
            {
                // Spaces and underscores are removed and the text is lowercased. For example,
                // "Model 6300_X" becomes "model6300x", which contains "6300", so the method
                // returns true. Other punctuation, such as dots, is kept.
                string deviceModelNormalized = deviceModel.Replace(" ", "").Replace("_", "").ToLower();
                foreach (string supportedModel in _supportedDevicesTransactionNumber)
                {
                    if (deviceModelNormalized.Contains(supportedModel))
                    {
                        result = true;
                        // One match is enough, so the loop stops at the first entry that matches.
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns only the XML of the read. The configurator that read it is dropped.
        /// </summary>
        private string InternalGetDeviceConfigurationXml(IDeviceInformation device, ushort? configurationPortNumber)
        {
            return InternalGetDeviceConfigurationData(device, configurationPortNumber).ConfigurationXml;
        }

        /// <summary>
        /// Connects to a non-writer device, reads its model and then its configuration XML, and
        /// returns both the XML and the configurator. Any failure is rethrown wrapped as "error
        /// loading configuration from the device".
        /// </summary>
        private DeviceConfigurationData InternalGetDeviceConfigurationData(IDeviceInformation device, ushort? configurationPortNumber)
        {
            string configurationXml = null;
            NTGConfigurator configurator = null;

            // A missing port, or port 0, falls back to 8208.
            if (!configurationPortNumber.HasValue || configurationPortNumber.Value == 0)
            {
                configurationPortNumber = 8208;
            }
            CommunicationOptionsAccessEngine commsOptions = new CommunicationOptionsAccessEngine();
            try
            {
                // The funline extension is checked first, so a device that has both a funline and
                // an access extension is reached at the funline remote location.
                if (device.FunlineDeviceExtension != null)
                {
                    commsOptions.PortNumber = (int)configurationPortNumber;
                    commsOptions.RemoteLocation = device.FunlineDeviceExtension.RemoteLocation;
                }
                else if (device.AccessDeviceExtension != null)
                {
                    commsOptions.PortNumber = (int)configurationPortNumber;
                    commsOptions.RemoteLocation = device.AccessDeviceExtension.IpAddress.ToString();
                }
                else if (device.CardReaderDeviceExtension != null)
                {
                    throw new NotImplementedException("Device type not implemented");
                }
                else if (device.NetWriterDeviceExtension != null)
                {
                    // Writer devices have to go through InternalGetNetWriterConfiguration.
                    // Reaching this method with one is an error.
                    throw new InvalidOperationException("Net writer configuration must be retrieved by different method");
                }
                else
                {
                    throw new NotImplementedException("Device type not implemented");
                }

                // The Device descriptor names the configurator type, and it carries the
                // communication options built above, so this configurator uses that port and
                // remote location.
                configurator = new NTGConfigurator(new Device
                {
                    TypeName = "NTG",
                    Assembly = "LORRIVEX.Comms.DeviceConfiguration.dll",
                    Class = "NTGConfigurator",
                    CommunicationMode = Device.CommunicationModes.Stream,
                    CommunicationOptions = { commsOptions }
                });

                configurator.SchemaMapper = new SchemaMapperBase();
                ApplicationLogger.LogInformation("Reading Device Information");
                // Device information has to be read before the configuration. Its model decides
                // whether transaction numbers are sent during the reads and writes that follow.
                var deviceInfo = configurator.GetDeviceInformationExtended();
                if (deviceInfo == null)
                    throw new Exception("The connection to the device could not be established.");

                configurator.SendTransactionNummber = SupportsTransactionNumber(deviceInfo.DeviceModel);
                
                ApplicationLogger.LogInformation("Reading Device Configuration");
                configurationXml = configurator.GetConfiguration();
                // The configurator reports failures through ErrorList instead of throwing. Every
                // entry is logged and joined into one exception message, one "- " line per error.
                if (configurator.ErrorList.Count > 0)
                {
                    // Handle Errors
                    string errors = "The following errors occured:" + Environment.NewLine;
                    foreach (string error in configurator.ErrorList)
                    {
                        errors += "- " + error + Environment.NewLine;
                        ApplicationLogger.LogError("error loading config: " + error);
                    }
                    throw new Exception(errors);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("error loading configuration from the device", ex);
            }
            finally
            {
                // Runs on success and on failure. The configurator returned below outlives this
                // call and is the one used later to save.
                commsOptions.CloseCommChannel();
            }
            return new DeviceConfigurationData { ConfigurationXml = configurationXml, NTGConfigurator = configurator };
        }

        /// <summary>
        /// Reads a writer device over G7 communication and returns its configuration as an item
        /// tree. Communication is stopped even when the read or the conversion throws.
        /// </summary>
        private ConfigurationItem InternalGetNetWriterConfiguration(IDeviceInformation device, ushort? configurationPortNumber)
        {
            ConfigurationItem configurationItem = null;

            //Initialize communication
            CommunicationOptionsTCP commsOptions = new CommunicationOptionsTCP();
            commsOptions.PortNumber = (int)configurationPortNumber;
            commsOptions.RemoteLocation = device.NetWriterDeviceExtension.RemoteLocation.ToString();
            // The comms channel is built from the TCP options, and the factory wraps it for the
            // writer device type.
            IG7Communication communication = new G7CommunicationFactory(commsOptions.CreateCommsChannel(), G7DeviceType.NetWriter).CreateCommsChanel();

            communication.Start();
            try
            {
                //Read the configuration from the device
                var configurationTree = GetConfigurationTree(communication, device, configurationPortNumber);
                // Serves as a nameless placeholder root for the conversion. Its first sub-item, if
                // there is one, is returned instead of the placeholder.
                configurationItem = new ConfigurationItem();
                ConvertConfigurationTree(configurationTree, configurationItem);

                // The conversion adds a group's parameters before its sub-groups. So if the tree
                // root holds any parameters, the first of those is returned rather than a group.
                if (configurationItem.SubItems.Count > 0)
                {
                    configurationItem = configurationItem.SubItems.First();
                }
            }
            finally
            {
                communication.Stop();
            }
            return configurationItem;
        }

        /// <summary>
        /// Walks the edited item tree next to the device's group tree and adds one
        /// ConfigurationParameter for every leaf item, changed or not. Groups and parameters are
        /// matched by name without regard to case. An unknown group or parameter, or an edit to a
        /// read-only parameter, throws and aborts the whole write.
        /// </summary>
        private void CreateConfigurationParameters(ConfigurationItem configurationItem, ConfigurationParameterGroup parameterGroup, List<ConfigurationParameter> configurationParameters, List<int> parentBranchGIDs)
        {
            if (configurationItem.SubItems != null)
            {
                foreach (var item in configurationItem.SubItems)
                {
                    if (item.IsGroup)
                    {
                        // SingleOrDefault throws if the device has two groups whose names differ
                        // only in case.
                        ConfigurationParameterGroup existingGroup = parameterGroup.Groups.SingleOrDefault(x => x.Name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase));
                        if (existingGroup != null)
                        {
                            // The branch list is copied before this group's GID is appended, so
                            // sibling groups never share or extend each other's path.
                            List<int> nextBranchIds = parentBranchGIDs.ToList();
                            nextBranchIds.Add(existingGroup.GID);
                            CreateConfigurationParameters(item, existingGroup, configurationParameters, nextBranchIds);
                        }
                        else
                        {
                            throw new Exception("Group doesn't exist: " + item.Name);
                        }
                    }
                    else
                    {
                        ConfigurationParameter existingParameter = parameterGroup.ConfigurationParameters.SingleOrDefault(x => x.Name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase));
                        if (existingParameter != null)
                        {
                            // Any leaf that matches a read-only parameter throws, even when its
                            // value was not changed.
                            if (existingParameter.ReadOnly)
                            {
                                throw new Exception("Parameter is read-only: " + existingParameter.Name);
                            }
                            else
                            {
                                // Everything except Value is taken from the device's parameter.
                                // The GID path is copied for the same reason as the branch list
                                // above.
                                ConfigurationParameter configurationParameter = new ConfigurationParameter
                                {
                                    ItemId = existingParameter.ItemId,
                                    HelpId = existingParameter.HelpId,
                                    ReadOnly = false, // It is not read-only
                                    Value = ConvertValue(item.Value, (G7ParameterType)existingParameter.Type),
                                    Default = existingParameter.Default,
                                    Name = existingParameter.Name,
                                    Type = existingParameter.Type,
                                    Min = existingParameter.Min,
                                    Max = existingParameter.Max,
                                    ValueList = existingParameter.ValueList,
                                    GID = parentBranchGIDs.ToList()
                                };
                                configurationParameters.Add(configurationParameter);
                            }
                        }
                        else
                        {
                            throw new Exception("Parameter doesn't exist: " + item.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the edited text into the runtime type each G7 parameter type expects. Types not
        /// listed keep the string as it is. Parse throws on bad input, for example "300" for
        /// Integer8 raises an OverflowException, and this aborts the write before anything is sent.
        /// </summary>
        private object ConvertValue(string value, G7ParameterType type)
        {
            object result = value;
            switch (type)
            {
                case G7ParameterType.Integer8:
                    result = byte.Parse(value);
                    break;
                case G7ParameterType.Integer16:
                    result = ushort.Parse(value);
                    break;
                case G7ParameterType.Integer32:
                    result = uint.Parse(value);
                    break;
                case G7ParameterType.Boolean:
                    result = bool.Parse(value);
                    break;
                // Both date types, and TimeOfDay below, expect an int, so the text must be a plain
                // whole number rather than a formatted date or time.
                case G7ParameterType.DaysSinceDate:
                case G7ParameterType.SecsSinceDate:
                    result = int.Parse(value);
                    break;
                case G7ParameterType.TimeOfDay:
                    result = int.Parse(value);
                    break;
                case G7ParameterType.SignedDecimal:
                    result = decimal.Parse(value);
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reads the writer's current parameter tree, maps the edited items onto it, and writes
        /// every resulting parameter in one WriteConfiguration call. Communication is stopped even
        /// if the mapping or the write throws.
        /// </summary>
        private void InternalSetNetWriterConfiguration(IDeviceInformation device, ushort? configurationPortNumber, ConfigurationItem rootConfigurationItem)
        {
            //Initialize communication
            CommunicationOptionsTCP commsOptions = new CommunicationOptionsTCP();
            commsOptions.PortNumber = (int)configurationPortNumber;
            commsOptions.RemoteLocation = device.NetWriterDeviceExtension.RemoteLocation.ToString();
            IG7Communication communication = new G7CommunicationFactory(commsOptions.CreateCommsChannel(), G7DeviceType.NetWriter).CreateCommsChanel();
            List<ConfigurationParameter> configurationParameters = new List<ConfigurationParameter>();
            List<int> gIdBranch = new List<int>();

            communication.Start();
            try
            {
                //Read the configuration from the device
                var configurationTree = GetConfigurationTree(communication, device, configurationPortNumber);

                // Matching starts one level down, at the first group under the root, in the same
                // way InternalGetNetWriterConfiguration skips its placeholder on the read side.
                if (configurationTree.Groups.Count > 0)
                {
                    configurationTree = configurationTree.Groups.First();
                }

                // The GID path handed to the parameters starts with 0, and each nested group's GID
                // is appended below that.
                gIdBranch.Add(0);
                CreateConfigurationParameters(rootConfigurationItem, configurationTree, configurationParameters, gIdBranch);

                // A false result from the device is turned into an exception. Nothing is retried.
                if (!communication.WriteConfiguration(configurationParameters))
                {
                    throw new Exception("Unable to set the configuration");
                }
            }
            finally
            {
                communication.Stop();
            }
        }

        /// <summary>
        /// Gives a group the name stored under its full GID path, then does the same for every
        /// sub-group. If no path matches, the group keeps its existing name.
        /// </summary>
        private void SetGroupName(ConfigurationParameterGroup group, List<int> parentBranchGIDs, Dictionary<List<int>, string> groupBranchWithName)
        {
            // The branch list is copied so that appending this group's GID leaves the caller's
            // list untouched for the sibling groups.
            List<int> branchGids = parentBranchGIDs.ToList();
            branchGids.Add(group.GID);

            //Get the name
            foreach (var branch in groupBranchWithName)
            {
                bool branchEqual = false;
                if (branch.Key.Count == branchGids.Count)
                {
                    branchEqual = true;
                    for (int i = 0; i < branch.Key.Count; i++)
                    {
                        if (branch.Key[i] != branchGids[i])
                        {
                            branchEqual = false;
                            break;
                        }
                    }
                }

                if (branchEqual)
                {
                    group.Name = branch.Value;
                    // The first matching path wins.
                    break;
                }
            }

            foreach (var subGroup in group.Groups)
            {
                SetGroupName(subGroup, branchGids, groupBranchWithName);
            }
        }

        /// <summary>
        /// Builds a group tree from the flat parameter list of a writer device, then names the
        /// groups. The root has GID -1 and gets no name.
        /// </summary>
        private ConfigurationParameterGroup GetConfigurationTree(IG7Communication communication, IDeviceInformation device, ushort? configurationPortNumber)
        {
            ConfigurationParameterGroup rootGroup = new ConfigurationParameterGroup(-1);
            var groupBranchWithName = communication.GetConfigurationGroupNames();
            //Get the parameters
            foreach (var parameter in communication.GetDeviceConfiguration())
            {
                var group = rootGroup;
                // Each parameter's GID list is a path of group IDs from the root. Missing groups
                // are created along the way. For example, GID [0,3] puts the parameter into group
                // 3 inside group 0, and a parameter with an empty GID list lands on the root
                // itself.
                foreach (int gid in parameter.GID)
                {
                    // SingleOrDefault relies on the GIDs being unique within one parent group,
                    // which holds here because a group is added only when no group with that GID
                    // exists yet.
                    var existingGroup = group.Groups.SingleOrDefault(x => x.GID == gid);
                    if (existingGroup == null)
                    {
                        existingGroup = new ConfigurationParameterGroup(gid);
                        group.Groups.Add(existingGroup);
                    }
                    group = existingGroup;
                }
                group.ConfigurationParameters.Add(parameter);
            }

            //Supply the group names
            List<int> branchGid = new List<int>();
            // The naming starts with an empty path, so each top-level group's lookup path is just
            // its own GID.
            rootGroup.Groups.ForEach(x => SetGroupName(x, branchGid, groupBranchWithName));

            return rootGroup;
        }

        /// <summary>
        /// Copies a group's parameters, and then its sub-groups recursively, as children of
        /// parentItem. Inside each group, leaf items therefore come before group items.
        /// </summary>
        private void ConvertConfigurationTree(ConfigurationParameterGroup group, ConfigurationItem parentItem)
        {
            foreach (var parameter in group.ConfigurationParameters)
            {

                DataTypes dataType = GetDataTypeFromG7ParameterType((G7ParameterType)parameter.Type);
                // For UPDOWN, URL and EMAIL the device's Min and Max become length limits. Every
                // other type, including TEXT, keeps them as value strings.
                bool isValueString = dataType == DataTypes.UPDOWN || dataType == DataTypes.URL || dataType == DataTypes.EMAIL;

                ConfigurationItem childConfigurationItem = new ConfigurationItem
                {
                    Name = parameter.Name,
                    Parent = parentItem,
                    MinValue = isValueString ? null : parameter.Min.ToString(),
                    MaxValue = isValueString ? null : parameter.Max.ToString(),
                    MinLength = isValueString ? (int)parameter.Min : (int?)null,
                    MaxLength = isValueString ? (int)parameter.Max : (int?)null,
                    DefaultValue = parameter.Default.ToString(),
                    ValueType = dataType.ToString(),
                    IsReadOnly = parameter.ReadOnly,
                    Value = parameter.Value.ToString(),
                    IsGroup = false
                };
                // SubItems is created only when the first child is added, so a group with neither
                // parameters nor sub-groups keeps SubItems null.
                if (parentItem.SubItems == null)
                {
                    parentItem.SubItems = new List<ConfigurationItem>();
                }
                parentItem.SubItems.Add(childConfigurationItem);
            }

            foreach (var subGroup in group.Groups)
            {
                ConfigurationItem subGroupItem = new ConfigurationItem
                {
                    Name = subGroup.Name,
                    Parent = parentItem,
                    IsGroup = true
                };
                if (parentItem.SubItems == null)
                {
                    parentItem.SubItems = new List<ConfigurationItem>();
                }
                parentItem.SubItems.Add(subGroupItem);
                ConvertConfigurationTree(subGroup, subGroupItem);
            }
        }

        /// <summary>
        /// Maps a G7 parameter type to the data type used for items. Any type not listed becomes
        /// TEXT.
        /// </summary>
        private DataTypes GetDataTypeFromG7ParameterType(G7ParameterType parameterType)
        {
            DataTypes dataType = DataTypes.TEXT;
            switch (parameterType)
            {
                case G7ParameterType.Integer8:
                    dataType = DataTypes.BYTE;
                    break;
                case G7ParameterType.Integer16:
                    dataType = DataTypes.WORD;
                    break;
                case G7ParameterType.Integer32:
                    dataType = DataTypes.UINTEGER;
                    break;
                case G7ParameterType.Boolean:
                    dataType = DataTypes.BOOLEAN;
                    break;
                // String and FixedLengthString both become UPDOWN, so ConvertConfigurationTree
                // treats their Min and Max as lengths.
                case G7ParameterType.String:
                    dataType = DataTypes.UPDOWN;
                    break;
                case G7ParameterType.StringPlus:
                    dataType = DataTypes.TEXT;
                    break;
                // TrueString becomes EMAIL, which also falls under the length handling in
                // ConvertConfigurationTree.
                case G7ParameterType.TrueString:
                    dataType = DataTypes.EMAIL;
                    break;
                case G7ParameterType.LocalTime:
                    dataType = DataTypes.TIME;
                    break;
                case G7ParameterType.DaysSinceDate:
                    dataType = DataTypes.DAYS_SINCE;
                    break;
                case G7ParameterType.SecsSinceDate:
                    dataType = DataTypes.SECS_SINCE;
                    break;
                case G7ParameterType.TimeOfDay:
                    dataType = DataTypes.TIME_OF_DAY;
                    break;
                case G7ParameterType.IPAddress:
                    dataType = DataTypes.IPADDRESS;
                    break;
                case G7ParameterType.SignedDecimal:
                    dataType = DataTypes.DECIMAL;
                    break;
                case G7ParameterType.IEEEFloat:
                    dataType = DataTypes.FLOAT;
                    break;
                case G7ParameterType.FixedLengthString:
                    dataType = DataTypes.UPDOWN;
                    break;
            }
            return dataType;
        }
    }
}
