/*
 * Holds one prescription setting: its ID, the type its value has and the value as an object. The
 * three-argument constructor sets all three at once.
 */
using System;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// One setting of a prescription.
    /// </summary>
    public class DeviceRxSetting
    {
        public DeviceRxSetting()
        {
        }

        public DeviceRxSetting(string id, Type valueType, object value)
        {
            ID = id;
            ValueType = valueType;
            CurrentValue = value;
        }

        public string ID { get; set; }

        public Type ValueType { get; set; }

        public object CurrentValue { get; set; }
    }
}
