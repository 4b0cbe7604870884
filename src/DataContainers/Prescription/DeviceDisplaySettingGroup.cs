using System.Collections.Generic;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// A group of display settings in a device definition.
    /// </summary>
    public class DeviceDisplaySettingGroup
    {
        public List<DeviceDisplaySetting> DisplaySettings { get; } = new List<DeviceDisplaySetting>();
    }
}
