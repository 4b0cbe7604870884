using System;
using Encore.DataContainers.Prescription;

namespace Encore.BL.DeviceDefinition.Parser
{
    /// <summary>
    /// Looks up device definitions.
    /// </summary>
    public static class DeviceDefinitionUtilities
    {
        /// <summary>
        /// Loads the device's definition through a business object of the given type and returns
        /// the definition for the circuit type, mode and mode attribute.
        /// </summary>
        public static DeviceUIPrescriptionDefinition GetDeviceDefinition(Type businessObjectType, string device, string circuitType, string mode, string modeAttribute)
        {
            DeviceDefinitionBO businessObject = (DeviceDefinitionBO)Activator.CreateInstance(businessObjectType);
            businessObject.Load(device);
            return businessObject.GetDefinition(circuitType, mode, modeAttribute);
        }
    }
}
