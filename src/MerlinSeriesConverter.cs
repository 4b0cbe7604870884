/*
 * Turns the prescription carried by a device's therapy session, a dictionary of setting names to
 * string values, into a DeviceRxData prescription for one patient. Both public Convert overloads
 * pick out a session time (converted to UTC with the given offset), the therapy mode, the model
 * and serial numbers and the dictionary, and pass them to the private Convert. That method gets
 * the device code and mode strings from a data-access object taken from the DI context. It seeds a
 * new Rx with Mode and ModeAttribute, then loads the UI prescription definition for that device
 * and mode. TransformUDFRxtoDeviceRx then walks every display setting of that definition and fills
 * one Rx setting for each. Each value comes from the dictionary, or for many settings from the
 * patient's previous Rx, or else from the definition's own default.
 */
using Encore.BL.DeviceDefinition.Parser;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.DI;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V6;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Encore.BL.PrescriptionConversion
{
    /// <summary>
    /// Holds no fields, so each call works only from its arguments, the DI context and the
    /// device-definition lookup.
    /// </summary>
    internal class MerlinSeriesConverter : IUDFToRxConverter
    {
        /// <summary>
        /// Entry point for full device data: only the one session taken from the end of Sessions is
        /// converted, and earlier sessions and their prescriptions play no part in the result.
        /// </summary>
        public DeviceRxData Convert(int patientID, PatientTherapyDeviceData ptd, DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            // Takes the last entry of Sessions as the latest session. With no sessions,
            // LastOrDefault returns a default pair whose Value is null, and no Rx is made.
            KeyValuePair<DateTime, TherapySession> latestSession = ptd.Sessions.Sessions.LastOrDefault();
            if (latestSession.Value == null)
                return null;
            // The key's Date property drops the time of day, so a session keyed at 03:40 on some
            // day is passed on as 00:00 of that day before the offset is applied.
            DateTime sessionTime = Utility.ToUTCTime(latestSession.Key.Date, timeZoneOffSet);
            // The session's own prescription dictionary is passed on, and the previous Rx is
            // handed through for use as a source of fallback values.
            return Convert(patientID, patientsPreviousRx, sessionTime, latestSession.Value.TherapyMode, ptd.ModelNumber, ptd.SerialNumber, latestSession.Value.Prescription);
        }

        /// <summary>
        /// Entry point for a single session record; unlike the other overload it passes EndTime
        /// unchanged to the UTC conversion rather than only its date part.
        /// </summary>
        public DeviceRxData Convert(int patientID, SessionInfo sessionInfo, DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            // Every field is read through a cast to SessionInfoV6, so passing any other
            // SessionInfo subtype throws InvalidCastException here, before any conversion work
            // starts.
            DateTime sessionTime = Utility.ToUTCTime(((SessionInfoV6)sessionInfo).EndTime, timeZoneOffSet);

            return Convert(patientID, patientsPreviousRx, sessionTime,
                ((SessionInfoV6)sessionInfo).TherapyMode, ((SessionInfoV6)sessionInfo).DeviceModelNumber,
                ((SessionInfoV6)sessionInfo).DeviceSerialNumber, ((SessionInfoV6)sessionInfo).Prescription);
        }

        /// <summary>
        /// Shared core of both overloads. It returns null when the dictionary is empty or the model
        /// number maps to no device code; otherwise it returns a freshly built DeviceRxData, never
        /// the previous Rx itself.
        /// </summary>
        private DeviceRxData Convert(int patientID, DeviceRxData patientsPreviousRx, DateTime interactionTime, TherapyModes therapyMode, string modelNumber,
            string serialNumber, Dictionary<string, string> udfPrescription)
        {
            // The transform indexes DeviceRxSettings[0] on the previous Rx for its fallbacks, so a
            // missing Rx is replaced by a new one and an Rx with no settings groups has
            // CreatePrescription called on it, as the new Rx does below. The caller's own object
            // is changed by this step even when null is returned further down.
            if (patientsPreviousRx == null)
            {
                patientsPreviousRx = new DeviceRxData();
                patientsPreviousRx.CreatePrescription();
            }
            else if (patientsPreviousRx.DeviceRxSettings.Count == 0)
            {
                patientsPreviousRx.CreatePrescription();
            }

            // An empty dictionary gives no Rx at all rather than one built wholly from fallbacks;
            // a null dictionary would throw here.
            if (udfPrescription.Count == 0)
                return null;

            // Resolved by name on every call and cast to the interface; the same instance serves
            // both the device-code and the mode lookups below.
            IDeviceSupportDataAccess dataAccess = (IDeviceSupportDataAccess)DIContext.GetObject("DeviceSupportDataAccess");

            // An unknown model number yields a null or empty code, and the conversion stops with
            // null before any Rx is built.
            string deviceCode = dataAccess.GetDeviceCodeFromUnitModelNumber(modelNumber);
            if (string.IsNullOrEmpty(deviceCode))
                return null;

            // The session's therapy mode is first mapped to a UnitModes value, whose integer value
            // is the database ID used to fetch the mode and mode-attribute strings; both feed the
            // settings below and the definition lookup.
            UnitModes mappedMode = TherapyModeUtilities.MapTherapyModes(therapyMode);
            string mode, modeAttribute;
            dataAccess.GetModeAndModeAttributeFromDBID((int)mappedMode, out mode, out modeAttribute);

            // CreatePrescription is called here, as for the previous Rx above, before
            // DeviceRxSettings[0] is indexed.
            DeviceRxData newRxData = new DeviceRxData();
            newRxData.CreatePrescription();
            newRxData.PatientID = patientID;

            // Mode and ModeAttribute are added before the transform runs, so they come first in
            // group 0 and the definition's settings are added after them into the same group.
            DeviceRxSetting modeSetting = new DeviceRxSetting("Mode", typeof(string), mode);
            DeviceRxSetting modeAttributeSetting = new DeviceRxSetting("ModeAttribute", typeof(string), modeAttribute);

            newRxData.DeviceRxSettings[0].Add(modeSetting.ID, modeSetting);
            newRxData.DeviceRxSettings[0].Add(modeAttributeSetting.ID, modeAttributeSetting);

            newRxData.Device = deviceCode;
            newRxData.InteractionTime = interactionTime;
            // The circuit type is fixed to NA, matching the circuit argument given to the
            // definition lookup below.
            newRxData.CircuitType = "NA";
            newRxData.Equipment.SerialNumber = serialNumber;

            // The definition chosen by device code, circuit, mode and attribute decides which
            // settings the new Rx will contain: only its display settings become Rx settings.
            DeviceUIPrescriptionDefinition uiDefintion = DeviceDefinitionUtilities.GetDeviceDefinition(typeof(DeviceDefinitionBO), deviceCode, "NA", mode, modeAttribute);

            // Fills newRxData in place, taking values from the dictionary first and from
            // patientsPreviousRx as a fallback; nothing is returned.
            TransformUDFRxtoDeviceRx(udfPrescription, uiDefintion, patientsPreviousRx, newRxData);
            // Type and state are set after the transform, whatever the settings turned out to be,
            // including settings left with a null value.
            newRxData.PrescriptionType = PrescriptionTypes.UDFConversion;
            newRxData.RxState = PrescriptionState.BeingTested;
            return newRxData;
        }

        /// <summary>
        /// Builds one Rx setting per display setting of the definition, across all its groups. The
        /// switch picks the dictionary key for each setting ID and how its string is turned into a
        /// value. Three patterns recur. The first is a plain parse that leaves the value null when
        /// the key is absent. The second is a parse that falls back to the previous Rx's value for
        /// the same ID and then to the definition's default. The third maps words such as Off or
        /// Disabled to numbers.
        /// </summary>
        private void TransformUDFRxtoDeviceRx(Dictionary<string, string> udfPrescription, DeviceUIPrescriptionDefinition uiDefintion, DeviceRxData patientsPreviousRx, DeviceRxData newRxData)
        {
            foreach (DeviceDisplaySettingGroup dsg in uiDefintion.DisplaySettingsGroups.Values)
            {
                foreach (DeviceDisplaySetting ds in dsg.DisplaySettings)
                {
                    // Each setting starts with the ID and value type of its display setting; the
                    // value stays null unless a branch below assigns one.
                    DeviceRxSetting rxSetting = new DeviceRxSetting();
                    rxSetting.ID = ds.Id;
                    rxSetting.ValueType = ds.ValueType;
                    rxSetting.CurrentValue = null; //we will overwrite this value later

                    string value;
                    // Setting IDs are matched by ordinary case-sensitive string comparison; an ID
                    // with no case of its own goes to the default branch.
                    switch (ds.Id)
                    {
                        //cpap
                        case "CPAP":
                            // Decimal settings parse with the invariant culture, so a stored 10.5
                            // becomes 10.5m whatever the server's culture. Text that is not a
                            // number throws FormatException and ends the whole conversion.
                            // Pressures like this one have no fallback: with the key absent the
                            // setting is kept with a null value.
                            if (udfPrescription.TryGetValue("CPAPPressure", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;

                        case "IPAP":
                            if (udfPrescription.TryGetValue("IPAPPressure", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;

                        case "EPAP":
                            if (udfPrescription.TryGetValue("EPAPPressure", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;

                        case "BreathRate":
                            if (udfPrescription.TryGetValue("BreathRate", out value))
                            {
                                // Words are checked before parsing and compared ignoring case: Off
                                // becomes 0, Auto becomes -1, and any other text is parsed as an
                                // integer, so 12 becomes 12.
                                if (string.Equals(value, "Off", StringComparison.OrdinalIgnoreCase))
                                    rxSetting.CurrentValue = 0;
                                else if (string.Equals(value, "Auto", StringComparison.OrdinalIgnoreCase))
                                    rxSetting.CurrentValue = -1;
                                else
                                    rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            }
                            break;

                        case "TimedInspiration":
                            if (udfPrescription.TryGetValue("InspiratoryTime", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            else
                            {
                                // When the key is absent the fallback has two steps. The previous
                                // Rx's value for the same ID is copied as it is, without
                                // conversion, and only if that Rx lacks the ID is the definition's
                                // default used.
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("TimedInspiration"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["TimedInspiration"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        // MaxIPAP and MinIPAP read the differently named keys IPAPMaxPressure and
                        // IPAPMinPressure and, like the other pressures, keep null when absent.
                        case "MaxIPAP":
                            if (udfPrescription.TryGetValue("IPAPMaxPressure", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;

                        case "MinIPAP":
                            if (udfPrescription.TryGetValue("IPAPMinPressure", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;

                        case "MaxPressure":
                            if (udfPrescription.TryGetValue("MaximumPressure", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;

                        case "MinEPAP":
                            // The EPAP and pressure-support bounds come from the short keys
                            // EPAPMin, EPAPMax, PSMin and PSMax and have no fallback.
                            if (udfPrescription.TryGetValue("EPAPMin", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;

                        case "MaxEPAP":
                            if (udfPrescription.TryGetValue("EPAPMax", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;

                        case "MinPressureSupport":
                            if (udfPrescription.TryGetValue("PSMin", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;

                        case "MaxPressureSupport":
                            if (udfPrescription.TryGetValue("PSMax", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;

                        case "HumidifierSetting":
                            // The dictionary key here contains a space, unlike the setting ID it
                            // fills.
                            if (udfPrescription.TryGetValue("Humidifier Setting", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("HumidifierSetting"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["HumidifierSetting"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        case "ByPassSystemOne":
                            // Boolean text is stored as 0 or 1: True in any case gives 1, False
                            // gives 0, and text that is neither throws FormatException.
                            if (udfPrescription.TryGetValue("Bypass System One Humidification", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("ByPassSystemOne"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["ByPassSystemOne"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        case "MaskResistance":
                            if (udfPrescription.TryGetValue("SystemOneMaskResistance", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("MaskResistance"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["MaskResistance"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        case "MaskResistanceLock":
                            if (udfPrescription.TryGetValue("SystemOneMaskResistanceLock", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("MaskResistanceLock"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["MaskResistanceLock"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        case "TubingType":
                            // Integer settings use Convert.ToInt32, so a decimal string such as
                            // 1.5 throws FormatException instead of being rounded.
                            if (udfPrescription.TryGetValue("TubingType", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("TubingType"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["TubingType"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        case "TubingTypeLock":
                            if (udfPrescription.TryGetValue("TubingTypeLock", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("TubingTypeLock"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["TubingTypeLock"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        case "DisconnectAlarm":
                            if (udfPrescription.TryGetValue("PatientDisconnectAlarm", out value))
                            {
                                // Alarm settings treat OFF, in any case, as 0; any other value
                                // must be an integer string and is stored as that integer.
                                if (string.Equals(value, "OFF", StringComparison.OrdinalIgnoreCase))
                                    rxSetting.CurrentValue = 0;
                                else
                                    rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("DisconnectAlarm"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["DisconnectAlarm"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        case "ApneaAlarm":
                            if (udfPrescription.TryGetValue("ApneaAlarm", out value))
                            {
                                if (string.Equals(value, "OFF", StringComparison.OrdinalIgnoreCase))
                                    rxSetting.CurrentValue = 0;
                                else
                                    rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("ApneaAlarm"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["ApneaAlarm"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        case "LowMinuteVentilationAlarm":
                            if (udfPrescription.TryGetValue("LowMinuteVentilationAlarm", out value))
                            {
                                if (string.Equals(value, "OFF", StringComparison.OrdinalIgnoreCase))
                                    rxSetting.CurrentValue = 0;
                                else
                                    rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("LowMinuteVentilationAlarm"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["LowMinuteVentilationAlarm"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        case "HighBreathRateAlarm":
                            // The HighBreathRateAlarm setting is filled from the
                            // HighRespiratoryRateAlarm key, with the same OFF rule and fallback as
                            // the other alarms.
                            if (udfPrescription.TryGetValue("HighRespiratoryRateAlarm", out value))
                            {
                                if (string.Equals(value, "OFF", StringComparison.OrdinalIgnoreCase))
                                    rxSetting.CurrentValue = 0;
                                else
                                    rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("HighBreathRateAlarm"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["HighBreathRateAlarm"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        case "LowTidalVolumeAlarm":
                            if (udfPrescription.TryGetValue("LowTidalVolumeAlarm", out value))
                            {
                                // Unlike the other alarms, any value other than OFF is stored as 1
                                // without being parsed, so this setting holds only on or off, not
                                // a level.
                                if (string.Equals(value, "OFF", StringComparison.OrdinalIgnoreCase))
                                    rxSetting.CurrentValue = 0;
                                else
                                    rxSetting.CurrentValue = 1;
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("LowTidalVolumeAlarm"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["LowTidalVolumeAlarm"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        // The flex and rise-time settings and their locks have no fallback:
                        // without a dictionary entry they stay null rather than copying the
                        // previous Rx.
                        case "BiFlexSetting":
                            if (udfPrescription.TryGetValue("FlexComfort", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            break;

                        case "BiFlexLock":
                            if (udfPrescription.TryGetValue("FlexComfortLock", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            break;

                        case "RiseTimeSetting":
                            if (udfPrescription.TryGetValue("RiseTime", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            break;

                        case "RiseTimeLock":
                            if (udfPrescription.TryGetValue("RiseTimeLock", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            break;

                        case "TriggerType":
                            if (udfPrescription.TryGetValue("TriggerType", out value))
                            {
                                // Only these three exact, case-sensitive names are recognised; any
                                // other text leaves the value null, and an absent key does the
                                // same since there is no fallback.
                                switch (value)
                                {
                                    case "AutoTrak":
                                        rxSetting.CurrentValue = 0;
                                        break;
                                    case "AutoTrakSensitive":
                                        rxSetting.CurrentValue = 1;
                                        break;
                                    case "FlowTrigger":
                                        rxSetting.CurrentValue = 2;
                                        break;
                                }
                            }
                            break;

                        // The trigger and cycle sensitivities fall back to earlier values,
                        // although TriggerType itself does not.
                        case "FlowTriggerSensitivity":
                            if (udfPrescription.TryGetValue("FlowTriggerSensitivity", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("FlowTriggerSensitivity"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["FlowTriggerSensitivity"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        case "FlowCycleSensitivity":
                            if (udfPrescription.TryGetValue("FlowCycleSensitivity", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("FlowCycleSensitivity"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["FlowCycleSensitivity"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        //ramp
                        case "RampEnabled":
                            // RampEnabled and RampTime are both derived from the single RampTime
                            // entry: Disabled, in any case, gives RampEnabled 0, and any other
                            // text gives 1.
                            if (udfPrescription.TryGetValue("RampTime", out value))
                            {
                                if (string.Equals(value, "Disabled", StringComparison.OrdinalIgnoreCase))
                                    rxSetting.CurrentValue = 0; //false
                                else
                                    rxSetting.CurrentValue = 1; //true
                            }
                            break;

                        case "RampTime":
                            if (udfPrescription.TryGetValue("RampTime", out value))
                            {
                                // A disabled ramp has no time in the dictionary, so the previous
                                // Rx's time, or the definition default, is kept. An entry of 20
                                // gives RampEnabled 1 and RampTime 20, while Disabled gives
                                // RampEnabled 0 and the old time. With no RampTime entry at all,
                                // both settings stay null.
                                if (string.Equals(value, "Disabled", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("RampTime"))
                                        rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["RampTime"].CurrentValue;
                                    else
                                        rxSetting.CurrentValue = ds.CurrentValue;
                                }
                                else
                                    rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            }
                            break;

                        // Unlike RampTime, the start pressure falls back to the previous Rx or the
                        // default when its key is missing.
                        case "RampStartPressure":
                            if (udfPrescription.TryGetValue("RampStartPressure", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("RampStartPressure"))
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["RampStartPressure"].CurrentValue;
                                else
                                    rxSetting.CurrentValue = ds.CurrentValue;
                            }
                            break;

                        // Both AVAPS settings are read only from the dictionary, AVAPSRate as a
                        // decimal and TidalVolume as an integer, and each stays null when its key
                        // is absent.
                        case "AVAPSRate":
                            if (udfPrescription.TryGetValue("AVAPSrate", out value))
                                rxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                            break;

                        case "TidalVolume":
                            if (udfPrescription.TryGetValue("TargetTidalVolume", out value))
                                rxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                            break;

                        // Any setting ID not named above is never read from the dictionary. It is
                        // copied from the previous Rx if that has the ID, otherwise taken from the
                        // definition's default.
                        default:
                            if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(ds.Id))
                                rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][ds.Id].CurrentValue;
                            else
                                rxSetting.CurrentValue = ds.CurrentValue;
                            break;
                    }

                    // Every setting goes into group 0 whatever display group it came from, so the
                    // definition's grouping is not carried into the Rx.
                    newRxData.DeviceRxSettings[0].Add(rxSetting.ID, rxSetting);
                }
            }
        }
    }
}
