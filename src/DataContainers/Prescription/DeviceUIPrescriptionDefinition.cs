using System.Collections.Generic;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// The settings a device shows for one circuit type, mode and mode attribute, grouped by name.
    /// </summary>
    public class DeviceUIPrescriptionDefinition
    {
        public Dictionary<string, DeviceDisplaySettingGroup> DisplaySettingsGroups { get; } = new Dictionary<string, DeviceDisplaySettingGroup>();
    }
}
