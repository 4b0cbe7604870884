using System;
using System.Collections.Generic;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// A patient's prescription for a device: its settings in groups, each keyed by setting ID.
    /// </summary>
    public class DeviceRxData
    {
        public int PatientID { get; set; }

        public string Device { get; set; }

        public DateTime InteractionTime { get; set; }

        public string CircuitType { get; set; }

        public PrescriptionTypes PrescriptionType { get; set; }

        public PrescriptionState RxState { get; set; }

        public DeviceRxEquipment Equipment { get; } = new DeviceRxEquipment();

        public List<Dictionary<string, DeviceRxSetting>> DeviceRxSettings { get; } = new List<Dictionary<string, DeviceRxSetting>>();

        /// <summary>
        /// Adds an empty settings group.
        /// </summary>
        public void AddSettingsGroup()
        {
            DeviceRxSettings.Add(new Dictionary<string, DeviceRxSetting>());
        }

        /// <summary>
        /// Starts a prescription with an empty settings group.
        /// </summary>
        public void CreatePrescription()
        {
            AddSettingsGroup();
        }
    }
}
