using System;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// A setting a device definition displays, with its default value.
    /// </summary>
    public class DeviceDisplaySetting
    {
        public string Id { get; set; }

        public Type ValueType { get; set; }

        public object CurrentValue { get; set; }
    }
}
