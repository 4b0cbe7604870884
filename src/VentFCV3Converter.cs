/*
 * Builds a new active prescription (DeviceRxData) for a VentFCV3 device from a session's key/value
 * prescription. The two public Convert overloads only collect inputs from their containers: the
 * last PTD session, or a PSTD session cast to SessionInfoV6. The inputs are a time, the therapy
 * mode, the model and serial numbers, and the UDF prescription dictionary. Both pass these to the
 * private Convert, which resolves the device code and mode through the data access object from
 * DIContext, fills the Rx header and loads the device UI definition. TransformUDFRxtoDeviceRx then
 * walks that definition's display settings and adds one Rx setting for each, taken from the UDF
 * keys, the patient's previous Rx or the definition's default.
 */
#region
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.DAL.Interface.Prescription;
using Encore.DI;
using Encore.BL.DeviceDefinition.Parser;
using Encore.Utilities;
#endregion

namespace Encore.BL.PrescriptionConversion
{
    using PSTD = Zentevik.Obtedex.TherapyDataContainers.PSTD;
    using PTD = Zentevik.Obtedex.TherapyDataContainers.PTD.PatientTherapyDeviceData;
    /// <summary>
    ///     Class which converts VentFCV3 device PSTD & PTD information to Rx site
    /// </summary>
    internal class VentFCV3Converter : IUDFToRxConverter
    {   
        #region Operations

        /// <summary>
        ///     Convert the PTD SummaryData to Device Prescription Data
        /// </summary>
        /// <param name="ptd">PatientTherapyDeviceData(PTD) Container</param>
        /// <returns>Device Prescription</returns>
        public DeviceRxData Convert(int patientID, PTD ptd, DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            // LastOrDefault on an empty session list gives a default pair. Its Value is then null,
            // and there is no prescription. The latest session is the last entry in the
            // collection's own order.
            KeyValuePair<DateTime, Zentevik.Obtedex.TherapyDataContainers.PTD.TherapySession> latestSession = ptd.Sessions.Sessions.LastOrDefault();
            if (latestSession.Value == null)
            {
                return null;
            }
            // Only the Date part of the session key is converted, which is midnight of that day,
            // so the interaction time keeps no time of day from the key before the offset is
            // applied.
            var sessionStartTime = Utility.ToUTCTime(latestSession.Key.Date, timeZoneOffSet);

            // Passes the last session's therapy mode and prescription dictionary, together with
            // the PTD-level model and serial numbers, to the shared private Convert, which does
            // all of the mapping.
            return this.Convert(patientID, patientsPreviousRx, sessionStartTime, latestSession.Value.TherapyMode, ptd.ModelNumber, ptd.SerialNumber,
                                latestSession.Value.Prescription);
        }

        /// <summary>
        ///     Convert the PSTD SummaryData to Device Prescription Data
        /// </summary>
        /// <param name="sessionInfo">PSTD Container</param>
        /// <returns>Device Prescription</returns>

        public DeviceRxData Convert(int patientID, PSTD.SessionInfo sessionInfo, DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            // The PSTD path uses the session's end time as the interaction time, where the PTD
            // path uses the session date. A SessionInfo that is not a SessionInfoV6 fails this
            // cast with an InvalidCastException.
            var sessionEndTime = Utility.ToUTCTime(((PSTD.V6.SessionInfoV6)sessionInfo).EndTime, timeZoneOffSet);

            return this.Convert(patientID, patientsPreviousRx, sessionEndTime, ((PSTD.V6.SessionInfoV6)sessionInfo).TherapyMode,
                                ((PSTD.V6.SessionInfoV6)sessionInfo).DeviceModelNumber, ((PSTD.V6.SessionInfoV6)sessionInfo).DeviceSerialNumber,
                                ((PSTD.V6.SessionInfoV6)sessionInfo).Prescription);
        }

        /// <summary>
        /// This method converts the udfPrescription into Rx
        /// </summary>
        /// <param name="patientID">PatientID </param>
        /// <param name="patientsPreviousRx">Previous Patient's RX</param>
        /// <param name="interactionTime">Session/Prescription</param>
        /// <param name="therapyMode">CPAP/APAP/BPAP</param>
        /// <param name="modelNumber">Device Model Number</param>
        /// <param name="serialNumber">Device serial number</param>
        /// <param name="udfPrescription">UDF prescription</param>
        /// <returns>Converted Rx</returns>
        private DeviceRxData Convert(int patientID, DeviceRxData patientsPreviousRx, DateTime interactionTime, Zentevik.Obtedex.TherapyDataContainers.TherapyModes therapyMode, string modelNumber,
                                     string serialNumber, Dictionary<string, string> udfPrescription)
        {
            // A missing previous Rx is replaced by an empty one with a created prescription.
            // CreatePrescription is called here, as on rxData below, before DeviceRxSettings[0] is
            // read in TransformUDFRxtoDeviceRx. This lets every lookup there fall through to the
            // definition defaults.
            if (patientsPreviousRx == null)
            {
                patientsPreviousRx = new DeviceRxData();
                patientsPreviousRx.CreatePrescription();
            }
            else if (patientsPreviousRx.DeviceRxSettings.Count == 0) patientsPreviousRx.CreatePrescription();
            // An empty UDF prescription gives null. This check comes after the setup above, so a
            // caller's previous Rx that had no settings has already had CreatePrescription called
            // on it even when null is returned.
            if (udfPrescription.Count == 0) return null;
            // The data access object is resolved by name from DIContext and cast. It serves both
            // the device code lookup and the mode lookup below.
            IDeviceSupportDataAccess deviceSupportDataAccess =
                (IDeviceSupportDataAccess)DIContext.GetObject("DeviceSupportDataAccess");
            string device = deviceSupportDataAccess.GetDeviceCodeFromUnitModelNumber(modelNumber);
            // A model number with no known device code gives no Rx at all.
            if (string.IsNullOrEmpty(device))
            {
                return null;
            }
            // The therapy mode is mapped to UnitModes, and its integer value is used as the
            // database id to fetch the mode and mode attribute strings. These strings become Rx
            // settings and also select the device definition.
            UnitModes unitMode = TherapyModeUtilities.MapTherapyModes(therapyMode);
            string mode, modeAttribute;
            deviceSupportDataAccess.GetModeAndModeAttributeFromDBID((int)unitMode, out mode, out modeAttribute);
            // The new Rx is built from scratch. The previous Rx is never changed here and serves
            // only as a source of fallback values.
            var rxData = new DeviceRxData();
            rxData.CreatePrescription();
            rxData.PatientID = patientID;
            // Setting the mode
            var modeRxSetting = new DeviceRxSetting("Mode", typeof (string), mode);
            var modeAttributeRxSetting = new DeviceRxSetting("ModeAttribute",typeof(string),modeAttribute);
            // Mode and ModeAttribute go into the same settings set, DeviceRxSettings[0], that the
            // transform later fills with one entry per display setting.
            rxData.DeviceRxSettings[0].Add(modeRxSetting.ID, modeRxSetting);
            rxData.DeviceRxSettings[0].Add(modeAttributeRxSetting.ID,modeAttributeRxSetting);
            rxData.Device = device;
            rxData.InteractionTime = interactionTime;
            // The circuit type "NA" matches the circuit argument passed to GetDeviceDefinition
            // below, so the stored Rx and the definition it was built from agree.
            rxData.CircuitType = "NA";
            // Every Rx built here is marked as a user adjustment made during therapy and is set
            // active.
            rxData.PrescriptionType = PrescriptionTypes.UserAdjustmentDuringTherapy;
            rxData.RxState = PrescriptionState.Active;
            rxData.Equipment.SerialNumber = serialNumber;
            // Get the DeviceDefinition
            DeviceUIPrescriptionDefinition uiDefintion =
                DeviceDefinitionUtilities.GetDeviceDefinition(typeof(DeviceDefinitionBO), device, "NA", mode, modeAttribute);
            // Fills rxData in place. patientsPreviousRx is only read.
            this.TransformUDFRxtoDeviceRx(udfPrescription, uiDefintion, patientsPreviousRx, rxData);
            return rxData;
        }

        /// <summary>
        ///     Converts the UDF Rx into Device Rx
        /// </summary>
        /// <param name="udfPrescription">UDF Rx</param>
        /// <param name="uiDefintion">Device UI Definition</param>
        /// <param name="patientsPreviousRx">Previously saved Patient's Rx</param>
        /// <param name="newRxData">New Device Rx</param>
        private void TransformUDFRxtoDeviceRx(Dictionary<string, string> udfPrescription, DeviceUIPrescriptionDefinition uiDefintion,
                                                       DeviceRxData patientsPreviousRx, DeviceRxData newRxData)
        {
            // Every display setting in every group produces one entry, even when its value stays
            // null. The order of entries follows the enumeration order of
            // DisplaySettingsGroups.Values.
            foreach (DeviceDisplaySettingGroup group in uiDefintion.DisplaySettingsGroups.Values)
            {
                foreach (DeviceDisplaySetting displaySetting in group.DisplaySettings)
                {
                    var rxSetting = new DeviceRxSetting();
                    rxSetting.ID = displaySetting.Id;
                    rxSetting.ValueType = displaySetting.ValueType;
                    // The value starts as null. Cases without a fallback (for example CPAP, IPAP,
                    // BiFlexLock and the alarms) leave a setting null when its UDF key is missing.
                    // RampStartPressure instead falls back to the previous Rx, and RiseTimeSetting
                    // falls back to the definition default.
                    rxSetting.CurrentValue = null;
                    string udfValue;
                    // The switch is keyed on the definition's setting id, and each case reads the
                    // UDF key that feeds it, which often has a different name (TidalVolume comes
                    // from TargetTidalVolume). Decimal parses use the invariant culture, so "10.5"
                    // becomes 10.5m on any server locale. A non-numeric string throws a
                    // FormatException and stops the whole conversion.
                    switch (displaySetting.Id)
                    {
                        case "CPAP":
                            if (udfPrescription.TryGetValue("CPAPPressure", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "IPAP":
                            if (udfPrescription.TryGetValue("IPAPPressure", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "EPAP":
                            if (udfPrescription.TryGetValue("EPAPPressure", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        // Integer settings parse with ToInt32, which rejects a fractional string
                        // such as "12.5" with a FormatException instead of rounding it.
                        case "BreathRate":
                            if (udfPrescription.TryGetValue("BreathRate", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "TimedInspiration":
                            if (udfPrescription.TryGetValue("InspiratoryTime", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "TidalVolume":
                            if (udfPrescription.TryGetValue("TargetTidalVolume", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "MaxIPAP":
                            if (udfPrescription.TryGetValue("IPAPMaxPressure", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "MinIPAP":
                            if (udfPrescription.TryGetValue("IPAPMinPressure", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        // One RampTime key feeds two settings. RampEnabled is 0 for "Disabled" in
                        // any letter case and 1 for any other value, for example "15" gives 1. A
                        // missing key leaves it null.
                        case "RampEnabled":
                            if (udfPrescription.TryGetValue("RampTime", out udfValue))
                            {
                                if (string.Equals(udfValue, "Disabled", StringComparison.OrdinalIgnoreCase))
                                {
                                    rxSetting.CurrentValue = 0;
                                    break;
                                }
                                rxSetting.CurrentValue = 1;
                            }
                            break;
                        // For RampTime, "Disabled" keeps the previous Rx's ramp time, or the
                        // definition default, so a disabled ramp keeps its last known duration
                        // instead of becoming zero. For example, "20" gives 20, and "disabled"
                        // with a previous value of 15 gives 15.
                        case "RampTime":
                            if (udfPrescription.TryGetValue("RampTime", out udfValue))
                            {
                                if (string.Equals(udfValue, "Disabled", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(displaySetting.Id))
                                        rxSetting.CurrentValue =
                                            patientsPreviousRx.DeviceRxSettings[0][displaySetting.Id].CurrentValue;
                                    else
                                        rxSetting.CurrentValue = displaySetting.CurrentValue;
                                    // This break leaves the switch before the integer parse, which
                                    // would throw on the text "Disabled".
                                    break;
                                }
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            }
                            break;
                        // The fallback order is the UDF value, then the previous Rx, then the
                        // definition default. This setting is therefore never left null by a
                        // missing UDF key.
                        case "RampStartPressure":
                            if (udfPrescription.TryGetValue("RampStartPressure", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            else if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(displaySetting.Id))
                                rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][displaySetting.Id].CurrentValue;
                            else rxSetting.CurrentValue = displaySetting.CurrentValue;
                            break;
                        // Any nonzero lock value collapses to 1, for example "3" gives 1 and "0"
                        // gives 0. A missing key takes the definition default.
                        case "RiseTimeLock":
                            if (udfPrescription.TryGetValue("RiseTimeLock", out udfValue))
                            {
                                var riseTimeLock = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                                if (riseTimeLock == 0)
                                    rxSetting.CurrentValue = 0;
                                else
                                    rxSetting.CurrentValue = 1;
                            }
                            else
                                rxSetting.CurrentValue = displaySetting.CurrentValue;
                            break;
                        // Uses the same 0/1 collapse as RiseTimeLock but has no fallback, so a
                        // missing FlexComfortLock key leaves BiFlexLock null.
                        case "BiFlexLock":
                            if (udfPrescription.TryGetValue("FlexComfortLock", out udfValue))
                            {
                                var flexComfortLock = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                                if (flexComfortLock == 0)
                                    rxSetting.CurrentValue = 0;
                                else
                                    rxSetting.CurrentValue = 1;
                            }
                            break;
                        case "BiFlexSetting":
                            if (udfPrescription.TryGetValue("FlexComfort", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "RiseTimeSetting":
                            if (udfPrescription.TryGetValue("RiseTime", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            else rxSetting.CurrentValue = displaySetting.CurrentValue;
                            break;
                        // The method names are matched exactly and case-sensitively: Classic gives
                        // 2, SystemOne gives 1 and HeatedTube gives 0. Any other name takes the
                        // definition default, and a missing key leaves the value null.
                        case "HumidificationMode":
                            if (udfPrescription.TryGetValue("HumidificationMethod", out udfValue))
                                switch (udfValue)
                                {
                                    case "Classic":
                                        rxSetting.CurrentValue = 2;
                                        break;
                                    case "SystemOne":
                                        rxSetting.CurrentValue = 1;
                                        break;
                                    case "HeatedTube":
                                        rxSetting.CurrentValue = 0;
                                        break;
                                    default:
                                        rxSetting.CurrentValue = displaySetting.CurrentValue;
                                        break;
                                }
                            break;
                        case "HumidifierSetting":
                            if (udfPrescription.TryGetValue("HumidifierSetting", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            else rxSetting.CurrentValue = displaySetting.CurrentValue;
                            break;
                        case "TubeTemp":
                            if (udfPrescription.TryGetValue("HeatedTubeSetting", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            else rxSetting.CurrentValue = displaySetting.CurrentValue;
                            break;
                        // Only a positive level is taken from the UDF. "0" or a missing key both
                        // give the definition default. Because && short-circuits, the first
                        // ToInt32 runs only when the key exists.
                        case "HumidityLevel":
                            bool hasHumidityLevel = udfPrescription.TryGetValue("HumidityLevelSetting", out udfValue);
                            if (hasHumidityLevel && System.Convert.ToInt32(udfValue) > 0)
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            else rxSetting.CurrentValue = displaySetting.CurrentValue;
                            break;
                        case "MaskResistance":
                            if (udfPrescription.TryGetValue("MaskResistanceSetting", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            break;
                        // Lock flags come in as boolean text. ToBoolean accepts "true" or "false"
                        // in any case, and the result is turned into 1 or 0, so "True" gives 1.
                        // Text such as "1" throws a FormatException.
                        case "MaskResistanceLock":
                            if (udfPrescription.TryGetValue("LockMaskResistanceSetting", out udfValue))
                                rxSetting.CurrentValue =
                                    System.Convert.ToInt32(System.Convert.ToBoolean(udfValue, CultureInfo.InvariantCulture),
                                                    CultureInfo.InvariantCulture);
                            break;
                        case "TubingType":
                            if (udfPrescription.TryGetValue("TubingTypeSetting", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "TubingTypeLock":
                            if (udfPrescription.TryGetValue("LockTubingTypeSetting", out udfValue))
                                rxSetting.CurrentValue =
                                    System.Convert.ToInt32(System.Convert.ToBoolean(udfValue, CultureInfo.InvariantCulture),
                                                    CultureInfo.InvariantCulture);
                            break;
                        case "LowTidalVolumeAlarm":
                            if (udfPrescription.TryGetValue("LowTidalVolumeAlarm", out udfValue))
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            break;
                        // For the alarm settings, "OFF" in any case gives 0, and any other value
                        // must be an integer. The inner break exits the switch before that parse,
                        // and a missing key leaves the value null.
                        case "DisconnectAlarm":
                            if (udfPrescription.TryGetValue("PatientDisconnectAlarm", out udfValue))
                            {
                                if (string.Equals(udfValue, "OFF", StringComparison.OrdinalIgnoreCase))
                                {
                                    rxSetting.CurrentValue = 0;
                                    break;
                                }
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            }
                            break;
                        case "ApneaAlarm":
                            if (udfPrescription.TryGetValue("ApneaAlarm", out udfValue))
                            {
                                if (string.Equals(udfValue, "OFF", StringComparison.OrdinalIgnoreCase))
                                {
                                    rxSetting.CurrentValue = 0;
                                    break;
                                }
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            }
                            break;
                        case "LowMinuteVentilationAlarm":
                            if (udfPrescription.TryGetValue("LowMinuteVentilationAlarm", out udfValue))
                            {
                                if (string.Equals(udfValue, "OFF", StringComparison.OrdinalIgnoreCase))
                                {
                                    rxSetting.CurrentValue = 0;
                                    break;
                                }
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            }
                            break;
                        // Settings with no case of their own copy the previous Rx's value when it
                        // has one, otherwise the definition default. Unmapped settings therefore
                        // carry over from the last saved Rx.
                        default:
                            if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(displaySetting.Id))
                                rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][displaySetting.Id].CurrentValue;
                            else
                                rxSetting.CurrentValue = displaySetting.CurrentValue;
                            break;
                    }

                    // Every case, including the breaks inside nested ifs, ends here, so each
                    // display setting is added exactly once under its id.
                    newRxData.DeviceRxSettings[0].Add(rxSetting.ID, rxSetting);
                }
            }
        }

        #endregion
    }
}
