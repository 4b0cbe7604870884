using Encore.BL.DeviceDefinition.Parser;
using Encore.BL.PrescriptionConversion.Helpers;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.DI;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V6;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Encore.BL.PrescriptionConversion
{
    /// <summary>
    /// Converts the nirvana UDF data container
    /// to a standard device rx data container.
    /// Also used for converting UDF formatted session data
    /// to Rx data container.
    /// </summary>
    internal class NirvanaConverter : IUDFToRxConverter
    {
        /// <summary>
        /// The list of devices which will use a special BiLevel Trial mode
        /// </summary>
        private readonly List<string> BILEVEL_TRIAL_DEVICES;

        /// <summary>
        /// Class Constructor
        /// </summary>
        public NirvanaConverter()
        {
            // The list is filled once here and only read by Convert to decide whether the BiLevel
            // auto-trial remap applies; matching is exact and case-sensitive on the device code.
            BILEVEL_TRIAL_DEVICES = new List<string>();
            BILEVEL_TRIAL_DEVICES.Add("");
            BILEVEL_TRIAL_DEVICES.Add("");
        }

        /// <summary>
        /// Converts the ptd information to its prescription representation
        /// </summary>
        /// <param name="patientID">The patients subject id</param>
        /// <param name="ptd">The patient's therapy device data</param>
        /// <param name="patientsPreviousRx">The equipment prescription data for either the previous prescription for this device or the previous prescription for the last device this patient used.</param>
        /// <param name="timeZoneOffSet">TimeZoneOffSet</param>
        /// <returns>The equipment prescription data</returns>
        public DeviceRxData Convert(int patientID, PatientTherapyDeviceData ptd, DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            // LastOrDefault relies on the session collection's ordering to pick the most recent
            // session; with no sessions the pair is default, its Value is null and there is no
            // prescription.
            KeyValuePair<DateTime, TherapySession> sessiondata = ptd.Sessions.Sessions.LastOrDefault();
            if (sessiondata.Value == null)
            {
                return null;
            }

            // Only the calendar date of the session key is kept, so the interaction time is
            // midnight of that day shifted to UTC by the offset, not the session's exact time.
            DateTime interactionTime = sessiondata.Key.Date.ToUTCTime(timeZoneOffSet);

            return Convert(patientID, patientsPreviousRx, interactionTime, sessiondata.Value.TherapyMode, ptd.ModelNumber, ptd.SerialNumber, sessiondata.Value.Prescription);
        }

        /// <summary>
        /// Converts the SDS information to its prescription representation
        /// </summary>
        /// <param name="patientID">The patients subject id</param>
        /// <param name="sessioninfo">The session info from the Prescription Sessions data</param>
        /// <param name="patientsPreviousRx">The equipment prescription data for either the previous prescription for this device or the previous prescription for the last device this patient used.</param>
        /// <param name="timeZoneOffSet">TimeZoneOffSet</param>
        /// <returns>The equipment prescription data</returns>
        public DeviceRxData Convert(int patientID, SessionInfo sessioninfo, DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            // The cast throws InvalidCastException for any SessionInfo that is not a
            // SessionInfoV6, so only V6 summaries can reach this converter.
            DateTime interactionTime = ((SessionInfoV6)sessioninfo).EndTime.ToUTCTime(timeZoneOffSet);

            return Convert(patientID, patientsPreviousRx, interactionTime, ((SessionInfoV6)sessioninfo).TherapyMode, ((SessionInfoV6)sessioninfo).DeviceModelNumber, ((SessionInfoV6)sessioninfo).DeviceSerialNumber, ((SessionInfoV6)sessioninfo).Prescription);
        }

        /// <summary>
        /// Converts the UDF information to its prescription representation
        /// </summary>
        /// <param name="patientID">The patients subject id</param>
        /// <param name="patientsPreviousRx">The equipment prescription data for either the previous prescription for this device or the previous prescription for the last device this patient used.</param>
        /// <param name="interactionTime">The interaction time that is converted to UTC time</param>
        /// <param name="therapyMode">The therapy mode from ptd</param>
        /// <param name="modelNumber">Device Model number</param>
        /// <param name="serialNumber">Device serial number</param>
        /// <param name="udfPrescription">UDF prescription data</param>
        /// <returns>The equipment prescription data</returns>
        private DeviceRxData Convert(int patientID, DeviceRxData patientsPreviousRx, DateTime interactionTime, TherapyModes therapyMode, string modelNumber, string serialNumber, Dictionary<string, string> udfPrescription)
        {
            // The mapper always indexes DeviceRxSettings[0] of the previous prescription, so an
            // empty or missing one gets a blank prescription here before any lookup.
            if (patientsPreviousRx == null)
            {
                patientsPreviousRx = new DeviceRxData();
                patientsPreviousRx.CreatePrescription();
            }
            else
                if (patientsPreviousRx.DeviceRxSettings.Count == 0)
                    patientsPreviousRx.CreatePrescription();

            // The data access object is resolved from the DI container by name on every call; the
            // registration must exist under this exact key.
            IDeviceSupportDataAccess deviceDataAccess = (IDeviceSupportDataAccess)DIContext.GetObject("DeviceSupportDataAccess");

            string device = deviceDataAccess.GetDeviceCodeFromUnitModelNumber(modelNumber);

            // An unknown model number yields no device code, and the caller receives null instead
            // of a prescription.
            if (string.IsNullOrEmpty(device))
                return null;

            // The pressure-enable variants are folded into their plain counterparts first so the
            // trial remap and the mode lookup below see one mode per family.
            UnitModes unitTherapyMode = therapyMode.MapTherapyModes();

            if (unitTherapyMode == UnitModes.PressureEnablePressureSupportVariable)
                unitTherapyMode = UnitModes.PressurePressureSupportVariable;
            if (unitTherapyMode == UnitModes.PressureEnableAutoPressureSupportVariable)
                unitTherapyMode = UnitModes.AutoCpapPressureSupportVariable;

            // Only the four pressure-support modes have trial equivalents; any other mode passes
            // through unchanged even on a trial device.
            if (BILEVEL_TRIAL_DEVICES.Contains(device))
            {
                switch (unitTherapyMode)
                {
                    case UnitModes.PressurePressureSupportVariable:
                        unitTherapyMode = UnitModes.BiLevelPsvAutoTrial;
                        break;
                    case UnitModes.AutoCpapPressureSupportVariable:
                        unitTherapyMode = UnitModes.BiLevelSpontaneousAutoTrial;
                        break;
                    case UnitModes.PressurePressureSupportFixed:
                        unitTherapyMode = UnitModes.BiLevelTimedAutoTrial;
                        break;
                    case UnitModes.AutoCpapPressureSupportFixed:
                        unitTherapyMode = UnitModes.BiLevelSpontaneousTimedAutoTrial;
                        break;
                }
            }

            string mode;
            string modeAttribute;

            // The numeric value of the enum is used as the database ID, so the UnitModes values
            // must stay aligned with the stored mode table.
            deviceDataAccess.GetModeAndModeAttributeFromDBID((int)unitTherapyMode, out mode, out modeAttribute);

            // Circuit type is always NA for this family, matching the CircuitType the mapper
            // stamps on the new prescription.
            DeviceUIPrescriptionDefinition deviceDefinition = DeviceDefinitionUtilities.GetDeviceDefinition(
                typeof(Encore.BL.DeviceDefinition.Parser.DeviceDefinitionBO), device, CircuitTypes.NA.ToString(), mode, modeAttribute);

            NirvanaRxMapper mapper = new NirvanaRxMapper(patientID, interactionTime, device, mode, modeAttribute, deviceDefinition, patientsPreviousRx);
            var newRxData = mapper.Map(udfPrescription);

            // The serial number is set after mapping because the mapper only fills settings,
            // device, patient and time.
            newRxData.Equipment.SerialNumber = serialNumber;

            return newRxData;
        }

    }
}
