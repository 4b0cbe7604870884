using System;
using System.Collections.Generic;
using System.Linq;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Encore.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers;
using Encore.DataContainers.Prescription;
using Encore.DI;
using Encore.DAL.Interface.Prescription;
using Encore.BL.DeviceDefinition.Parser;
using System.Globalization;
using Encore.Utilities;

namespace Encore.BL.PrescriptionConversion
{
    /// <summary>
    /// Q50 Series.
    /// </summary>
    class Q50SeriesConverter : IUDFToRxConverter
    {
        /// <summary>
        /// Bi Level Trial Devices
        /// </summary>
        private readonly List<string> BILEVEL_TRIAL_DEVICES;

        /// <summary>
        /// Pro With Auto IQ Extra Modes.
        /// </summary>
        private readonly List<UnitModes> ProWithAutoIQExtraModes;

        /// <summary>
        /// Initializes a new instance of the <see cref="Q50SeriesConverter"/> class. 
        /// </summary>
        public Q50SeriesConverter()
        {
            // Device codes are compared with List.Contains, which is ordinal and case-sensitive.
            // This differs from the OrdinalIgnoreCase check on REMstarProPR_US, so entries must
            // match the stored device code exactly.
            BILEVEL_TRIAL_DEVICES = new List<string>();
            BILEVEL_TRIAL_DEVICES.Add("REMstarProWithAutoIQ");
            BILEVEL_TRIAL_DEVICES.Add("REMstarAutoPR");
            BILEVEL_TRIAL_DEVICES.Add("REMstarAutoPR_US");

            // Modes that move a REMstarProPR_US unit onto the REMstarProWithAutoIQ device. Only T,
            // ST, S and ASV then get a trial remap. The ResMed and AVAPS entries keep their mode
            // and only change the device.
            ProWithAutoIQExtraModes = new List<UnitModes>();
            ProWithAutoIQExtraModes.Add(UnitModes.T);
            ProWithAutoIQExtraModes.Add(UnitModes.ST);
            ProWithAutoIQExtraModes.Add(UnitModes.S);
            ProWithAutoIQExtraModes.Add(UnitModes.ASV);
            ProWithAutoIQExtraModes.Add(UnitModes.ResMed_S9_ASV);
            ProWithAutoIQExtraModes.Add(UnitModes.ResMed_S9_CPAP);
            ProWithAutoIQExtraModes.Add(UnitModes.AVAPS);
        }

        /// <summary>
        /// Converts a device UDF to a device Rx returning a new instance of the DeviceRxData class.
        /// </summary>
        /// <param name="patientID">The ID of the patient that the UDF was read from.</param>
        /// <param name="ptd">The patient Therapy Data that contains prescriptions to convert to Rx data.</param>
        /// <param name="patientsPreviousRx">The patient's previous Rx loaded from the patient database.</param>
        /// <param name="timeZoneOffSet">The time zone offset in hours for local time stamps to convert to UTC.</param>
        /// <returns>The Converted Rx data in the form of a DeviceRxData library instance.</returns>
        public DeviceRxData Convert
            (int patientID
            , PatientTherapyDeviceData ptd
            , DeviceRxData patientsPreviousRx
            , double timeZoneOffSet)
        {
            // Use the last session.
            KeyValuePair<DateTime, TherapySession> session =
                ptd.Sessions.Sessions.LastOrDefault();
            // LastOrDefault on an empty session list gives a default pair with a null Value, and
            // there is nothing to convert.
            if (session.Value == null)
            {
                return null;
            }
            DateTime interactionTimeStamp = Utility.ToUTCTime(session.Key.Date, timeZoneOffSet);
            TherapyModes mode = session.Value.TherapyMode;
            string model = ptd.ModelNumber;
            string serialNumber = ptd.SerialNumber;
            Dictionary<string, string> udfPrescription = session.Value.Prescription;
            return Convert(patientID, patientsPreviousRx, interactionTimeStamp, mode, model, serialNumber, udfPrescription);
        }

        /// <summary>
        /// Converts a device UDF to a device Rx returning a new instance of the DeviceRxData class.
        /// </summary>
        /// <param name="patientID">The ID of the patient that the UDF was read from.</param>
        /// <param name="sessionInfo">The session info for the Prescription.</param>
        /// <param name="patientsPreviousRx">The patient's previous Rx loaded from the patient database.</param>
        /// <param name="timeZoneOffSet">The time zone offset in hours for local time stamps to convert to UTC.</param>
        /// <returns>The Converted Rx data in the form of a DeviceRxData library instance.</returns>
        public DeviceRxData Convert
            (int patientID
            , SessionInfo sessionInfo
            , DeviceRxData patientsPreviousRx
            , double timeZoneOffSet)
        {
            // The cast throws InvalidCastException unless sessionInfo is a SessionInfoV6. This
            // overload therefore only accepts V6 session info.
            DateTime interactionTimeStamp = Utility.ToUTCTime(((Zentevik.Obtedex.TherapyDataContainers.PSTD.V6.SessionInfoV6)sessionInfo).EndTime, timeZoneOffSet);
            TherapyModes mode = ((Zentevik.Obtedex.TherapyDataContainers.PSTD.V6.SessionInfoV6)(sessionInfo)).TherapyMode;
            string model = ((Zentevik.Obtedex.TherapyDataContainers.PSTD.V6.SessionInfoV6)sessionInfo).DeviceModelNumber;
            string serialNumber = ((Zentevik.Obtedex.TherapyDataContainers.PSTD.V6.SessionInfoV6)sessionInfo).DeviceSerialNumber;
            Dictionary<string, string> udfPrescription = ((Zentevik.Obtedex.TherapyDataContainers.PSTD.V6.SessionInfoV6)(sessionInfo)).Prescription;
            return Convert(patientID, patientsPreviousRx, interactionTimeStamp, mode, model, serialNumber, udfPrescription);
        }

        #region Change device mode according to trial mode

        /// <summary>
        /// Converts a device UDF to a device Rx.
        /// </summary>
        /// <param name="patientID">The patient ID associated with the UDF.</param>
        /// <param name="patientsPreviousRx">The patient's previous Rx loaded from the patient database.</param>
        /// <param name="interactionTime">The time of the interaction where the UDF was uploaded.</param>
        /// <param name="therapyMode">The mode of therapy for the UDF Rx.</param>
        /// <param name="modelNumber">The model number of the unit.</param>
        /// <param name="serialNumber">The serial number of the unit.</param>
        /// <param name="udfPrescription">The unit's actual Rx as a UDF.</param>
        private DeviceRxData Convert
            (int patientID
            , DeviceRxData patientsPreviousRx
            , DateTime interactionTime
            , TherapyModes therapyMode
            , string modelNumber
            , string serialNumber
            , Dictionary<string, string> udfPrescription)
        {
            // Create an empty device Rx to act as the patient's previous Rx if none was supplied.
            if (patientsPreviousRx == null)
            {
                // The fallback has an empty settings group, so the lookups in
                // TransformUDFRxtoDeviceRx fail and device-definition defaults are used.
                // DeviceRxSettings[0] must exist for those lookups to work.
                patientsPreviousRx = new DeviceRxData();
                patientsPreviousRx.CreatePrescription();
            }
            else if (patientsPreviousRx.DeviceRxSettings.Count == 0)
            {
                // This adds settings group 0 to a previous Rx that has none. It changes the
                // caller's object, not a copy.
                patientsPreviousRx.CreatePrescription();
            }

            // This shouldn't be possible, but its better to check anyway so we don't try building an Rx off of nothing.
            if (udfPrescription.Count == 0)
                return null;

            // Get the device using the unit mode number as a trusted Rx may not exist to corroborate the model number.
            IDeviceSupportDataAccess dataAccess = (IDeviceSupportDataAccess)DIContext.GetObject("DeviceSupportDataAccess");
            // The device code comes from the unit's own model number, because no earlier Rx may
            // exist to confirm it. An unknown model returns null or empty and no Rx is produced.
            string device = dataAccess.GetDeviceCodeFromUnitModelNumber(modelNumber);

            // Device is not setup to handle this unit model, so abandon the Rx.
            if (string.IsNullOrEmpty(device))
                return null;

            // Handle possible therapy modes that require co-located trial modes on Bi-Level Trial Devices.
            UnitModes unitMode = TherapyModeUtilities.MapTherapyModes(therapyMode);

            // Remap regardless of device type as Disease Management will never require this mode otherwise.
            if (unitMode == UnitModes.Mandibular_Repositioning)
                unitMode = UnitModes.S;

            // Remap regardless of device type as Disease Management will never require this mode otherwise.
            if (unitMode == UnitModes.Auto_with_EPAP)
                unitMode = UnitModes.T;

            // ProWithAutoIQ in US should transition into REMstarProWithAutoIQ device
            if (String.Equals(device, "REMstarProPR_US", StringComparison.OrdinalIgnoreCase) && ProWithAutoIQExtraModes.Contains(unitMode))
            {
                // This must happen before the trial-device check, because REMstarProWithAutoIQ is
                // in BILEVEL_TRIAL_DEVICES. That way a REMstarProPR_US unit reporting T, ST, S or
                // ASV also gets the trial-mode remap.
                device = "REMstarProWithAutoIQ";
            }

            // Dealing with a device which uses extra modes for other purposes.
            if (BILEVEL_TRIAL_DEVICES.Contains(device))
            {
                // Only T, ST, S and ASV are reinterpreted as trial modes. Because the
                // Mandibular_Repositioning and Auto_with_EPAP remaps above run first, those two
                // modes also become trial modes on these devices.
                switch (unitMode)
                {
                    case UnitModes.T:
                        unitMode = UnitModes.CPAP_Trial;
                        break;
                    case UnitModes.ST:
                        unitMode = UnitModes.Bi_Level_Trial;
                        break;
                    case UnitModes.S:
                        unitMode = UnitModes.Auto_Adjust_Pressure_Trial;
                        break;
                    case UnitModes.ASV:
                        unitMode = UnitModes.Auto_Flex_Lock_Trial;
                        break;
                    default:
                        break;
                }
            }

            // Setup the newly created Rx with the required data.
            string modeName;
            string modeAttribute;
            // The enum's integer value is used as the database ID, so UnitModes values must stay
            // aligned with the mode table.
            dataAccess.GetModeAndModeAttributeFromDBID((int)unitMode, out modeName, out modeAttribute);

            // Device Rx from UDF. All changes from an old prescription will derive from an auto-trial. All other
            // modifications triggered by the therapist result in the Rx state being set to Modified.
            DeviceRxData deviceRx = new DeviceRxData();
            // CreatePrescription must run before settings are added, because everything below
            // writes to DeviceRxSettings[0].
            deviceRx.CreatePrescription();
            deviceRx.PatientID = patientID;

            // Mode and ModeAttribute are added first. The definition lookup below uses the
            // same modeName and modeAttribute, so the stored mode and the copied settings come
            // from one definition.
            DeviceRxSetting unitModeSetting = new DeviceRxSetting("Mode", typeof(string), modeName);
            DeviceRxSetting unitModeAttributeSetting = new DeviceRxSetting("ModeAttribute", typeof(string), modeAttribute);

            deviceRx.DeviceRxSettings[0].Add(unitModeSetting.ID, unitModeSetting);
            deviceRx.DeviceRxSettings[0].Add(unitModeAttributeSetting.ID, unitModeAttributeSetting);
            deviceRx.Device = device;
            deviceRx.InteractionTime = interactionTime;
            deviceRx.CircuitType = "NA";
            deviceRx.PrescriptionType = PrescriptionTypes.Unconfirmed_High;
            deviceRx.RxState = PrescriptionState.AllocatedInUnit;
            deviceRx.Equipment.SerialNumber = serialNumber;
            // Circuit type "NA" matches the CircuitType set above. The definition chosen decides
            // which setting IDs are filled below.
            DeviceUIPrescriptionDefinition uiDefintion = DeviceDefinitionUtilities.GetDeviceDefinition(typeof(DeviceDefinitionBO), device, "NA", modeName, modeAttribute);
            TransformUDFRxtoDeviceRx(udfPrescription, uiDefintion, patientsPreviousRx, deviceRx);
            return deviceRx;
        }

        /// <summary>
        /// Transforms the UDF Rx to a device Rx.
        /// </summary>
        ///<param name="prescription">UDF prescription.</param>
        ///<param name="uiDefintion">Device definition.</param>
        ///<param name="patientsPreviousRx">Patient's latest doctor prescription.</param>
        ///<param name="newRxData">New Rx data.</param>
        private void TransformUDFRxtoDeviceRx(Dictionary<string, string> prescription,
            DeviceUIPrescriptionDefinition uiDefintion, DeviceRxData patientsPreviousRx, DeviceRxData newRxData)
        {
            // Convert the UDF using the "Mapped Device Variable Name" as the description found in the device definition file
            // will not be unique to the Rx data.
            foreach (DeviceDisplaySettingGroup group in uiDefintion.DisplaySettingsGroups.Values)
            {
                foreach (DeviceDisplaySetting setting in group.DisplaySettings)
                {
                    // Copy the settings and then set the "CurrentValue".
                    DeviceRxSetting rxSetting = new DeviceRxSetting()
                    {
                        ID = setting.Id,
                        ValueType = setting.ValueType,
                        CurrentValue = null
                    };

                    string value;
                    switch (setting.Id)
                    {
                        case "MinPressure":
                        case "AutoTrialMin":
                            // Standard and auto-trial limits both read the same UDF keys. One UDF
                            // min/max pair feeds whichever IDs the mode's definition lists.
                            if (prescription.TryGetValue("MinCPAPPressureSetting", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;
                        case "MaxPressure":
                        case "AutoTrialMax":
                            if (prescription.TryGetValue("MaxCPAPPressureSetting", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;
                        case "CPAP":
                            if (prescription.TryGetValue("CPAPPressureSetting", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;
                        case "IPAP":
                            if (prescription.TryGetValue("IPAPPressureSetting", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;
                        case "EPAP":
                            if (prescription.TryGetValue("EPAPPressureSetting", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;
                        case "MaxIPAP":
                            if (prescription.TryGetValue("MaxIPAPPressureSetting", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;
                        case "MinEPAP":
                            if (prescription.TryGetValue("MinEPAPPressureSetting", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;
                        case "MaxPressureSupport":
                            if (prescription.TryGetValue("MaxPressureSupportSetting", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;
                        case "MinPressureSupport":
                            if (prescription.TryGetValue("MinPressureSupportSetting", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;
                        case "RampEnabled":
                            // Any Ramp Time value other than "Disabled" (case-insensitive) enables
                            // the ramp, including a non-numeric value. A missing key leaves the
                            // value null.
                            if (prescription.TryGetValue("Ramp Time", out value))
                            {
                                if (string.Equals(value, "Disabled", StringComparison.OrdinalIgnoreCase))
                                    rxSetting.CurrentValue = 0;
                                else
                                    rxSetting.CurrentValue = 1;
                            }
                            break;
                        case "RampTime":
                            if (prescription.TryGetValue("Ramp Time", out value))
                            {
                                if (string.Equals(value, "Disabled", StringComparison.OrdinalIgnoreCase))
                                {
                                    // When the ramp is disabled the device reports no time, so the
                                    // previous Rx value is kept, or else the definition default. A
                                    // numeric value such as "15" is stored as 15. A non-numeric
                                    // value other than "Disabled" throws FormatException.
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(setting.Id))
                                        rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][setting.Id].CurrentValue;
                                    else
                                        rxSetting.CurrentValue = setting.CurrentValue; //Set to default value in device definition.
                                }
                                else
                                    rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            }
                            break;
                        case "RampStartPressure":
                            // The start pressure is read only if Ramp Time is present. If Ramp
                            // Time is absent, Ramp Start Pressure is ignored and the value stays
                            // null.
                            if (prescription.TryGetValue("Ramp Time", out value))
                            {
                                if (string.Equals(value, "Disabled", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(setting.Id))
                                        rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][setting.Id].CurrentValue;
                                    else
                                        rxSetting.CurrentValue = setting.CurrentValue; //Set to default value in device definition.
                                }
                                else if (prescription.TryGetValue("Ramp Start Pressure", out value))
                                {
                                    if (string.Equals(value, "Disabled", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(setting.Id))
                                            rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][setting.Id].CurrentValue;
                                        else
                                            rxSetting.CurrentValue = setting.CurrentValue; //Set to default value in device definition.
                                    }
                                    else
                                        rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                }
                            }
                            break;
                        case "RiseTimeLock":
                            // Unlike the flex locks below, a missing key falls back to the
                            // definition default instead of staying null.
                            if (prescription.TryGetValue("Comfort Feature Locked", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); // 1:0 for true:false.
                            else
                                rxSetting.CurrentValue = setting.CurrentValue; //Set to default value in device definition.
                            break;
                        case "BiFlexLock":
                        case "CFlexPlusLock":
                        case "CFlexLock":
                        case "AFlexLock":
                            if (prescription.TryGetValue("Comfort Feature Locked", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); // 1:0 for true:false.
                            break;
                        case "CFlexSetting":
                        case "AFlexSetting":
                        case "CFlexPlusSetting":
                        case "BiFlexSetting":
                            if (prescription.TryGetValue("Comfort Setting", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            break;
                        case "RiseTimeSetting":
                            // A non-numeric Comfort Setting falls back to the definition default
                            // here instead of throwing.
                            if (prescription.TryGetValue("Comfort Setting", out value) && Utility.IsNumeric(value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            else
                                rxSetting.CurrentValue = setting.CurrentValue; //Set to default value in device definition.
                            break;
                        case "HumidifierSetting":
                            if (prescription.TryGetValue("Humidifier Setting", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            break;
                        case "MaskResistance":
                            if (prescription.TryGetValue("Resistance Setting", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            break;
                        case "MaskResistanceLock":
                            if (prescription.TryGetValue("Resistance Feature Locked", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); // 1:0 for true:false.
                            break;
                        case "AltitudeCompensation":
                            if (prescription.TryGetValue("Altitude", out value))
                                // -1 converts from UDF format to Encore format.
                                rxSetting.CurrentValue = System.Convert.ToInt32(value) - 1;
                            break;
                        case "AutoOn":
                            if (prescription.TryGetValue("Auto On", out value))
                            {
                                // Matching is exact and case-sensitive. Any value other than
                                // "Disable" or "Enable" leaves CurrentValue null.
                                switch (value)
                                {
                                    case "Disable":
                                        rxSetting.CurrentValue = 0;
                                        break;
                                    case "Enable":
                                        rxSetting.CurrentValue = 1;
                                        break;
                                }
                            }
                            break;
                        case "AutoOff":
                            if (prescription.TryGetValue("Auto Off", out value))
                            {
                                // Matching is exact and case-sensitive. Any value other than
                                // "Disable" or "Enable" leaves CurrentValue null.
                                switch (value)
                                {
                                    case "Disable":
                                        rxSetting.CurrentValue = 0;
                                        break;
                                    case "Enable":
                                        rxSetting.CurrentValue = 1;
                                        break;
                                }
                            }
                            break;
                        case "MaskAlert":
                            if (prescription.TryGetValue("Mask Alert", out value))
                            {
                                // Matching is exact and case-sensitive. Any value other than
                                // "Disable" or "Enable" leaves CurrentValue null.
                                switch (value)
                                {
                                    case "Disable":
                                        rxSetting.CurrentValue = 0;
                                        break;
                                    case "Enable":
                                        rxSetting.CurrentValue = 1;
                                        break;
                                }
                            }
                            break;

                        // Viewable options screen
                        case "ViewOptionalScreen":
                            if (prescription.TryGetValue("Allow User View Optional Screens", out value))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); // 1:0 for true:false.
                            }
                            break;
                        // Any definition ID without a case above is carried over from the previous
                        // Rx, or else the definition default. A newly added UDF mapping needs its
                        // own case, or the device value is ignored.
                        default:
                            #region Device Variables Not Mapped To Be Rx Variables
                            #region Heated Tube
                            // Heated Tube Status is set on the device using the Rx variables, but never read back from the unit.
                            if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(setting.Id))
                                rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][setting.Id].CurrentValue;
                            else
                                rxSetting.CurrentValue = setting.CurrentValue; //Set to default value in device definition.
                            #endregion
                            #endregion
                            break;
                    }
                    // Every display setting in the device definition gets an entry, including
                    // those whose CurrentValue stayed null because the UDF lacked the key. Add
                    // throws if the definition repeats an ID across groups.
                    newRxData.DeviceRxSettings[0].Add(rxSetting.ID, rxSetting);
                }
            }
        }
        #endregion
    }
}
