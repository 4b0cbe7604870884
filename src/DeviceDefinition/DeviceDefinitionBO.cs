using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Encore.DataContainers.Prescription;

namespace Encore.BL.DeviceDefinition.Parser
{
    /// <summary>
    /// A device's definition file: the settings the device shows for each circuit type, mode and
    /// mode attribute.
    /// </summary>
    public class DeviceDefinitionBO
    {
        private XElement definitionFile;

        /// <summary>
        /// Loads the definition file of a device code from the DeviceDefinitions folder.
        /// </summary>
        public void Load(string device)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "DeviceDefinitions", device + ".xml");
            if (!File.Exists(path))
            {
                throw new ArgumentException("No device definition for device '" + device + "'.", "device");
            }

            definitionFile = XElement.Load(path);
        }

        /// <summary>
        /// Returns the definition for the circuit type, mode and mode attribute, each setting's
        /// default converted to its value type.
        /// </summary>
        public DeviceUIPrescriptionDefinition GetDefinition(string circuitType, string mode, string modeAttribute)
        {
            XElement definition = definitionFile.Elements("Definition").FirstOrDefault(d =>
                (string)d.Attribute("circuitType") == circuitType && (string)d.Attribute("mode") == mode && (string)d.Attribute("modeAttribute") == modeAttribute);
            if (definition == null)
            {
                throw new ArgumentException("No definition for device '" + (string)definitionFile.Attribute("device") + "', circuit type '" + circuitType +
                    "', mode '" + mode + "', mode attribute '" + modeAttribute + "'.");
            }

            DeviceUIPrescriptionDefinition uiDefinition = new DeviceUIPrescriptionDefinition();
            foreach (XElement group in definition.Elements("Group"))
            {
                DeviceDisplaySettingGroup settingGroup = new DeviceDisplaySettingGroup();
                foreach (XElement setting in group.Elements("Setting"))
                {
                    Type valueType = Type.GetType((string)setting.Attribute("type"), true);
                    settingGroup.DisplaySettings.Add(new DeviceDisplaySetting
                    {
                        Id = (string)setting.Attribute("id"),
                        ValueType = valueType,
                        CurrentValue = Convert.ChangeType((string)setting.Attribute("default"), valueType, CultureInfo.InvariantCulture)
                    });
                }

                uiDefinition.DisplaySettingsGroups.Add((string)group.Attribute("name"), settingGroup);
            }

            return uiDefinition;
        }
    }
}
