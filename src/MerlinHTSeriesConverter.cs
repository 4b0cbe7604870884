/*
 * Builds a new DeviceRxData prescription from the string key/value prescription carried in device
 * therapy data. The two public Convert overloads take the interaction time, therapy mode, model
 * number, serial number and raw prescription either from the last session of a
 * PatientTherapyDeviceData or from a SessionInfoV6. Both pass these to a shared private Convert.
 * That method resolves a data-access object by name from the DI container to look up the device
 * code and mode strings. It then seeds the new Rx with Mode and ModeAttribute and loads the
 * device's UI prescription definition for that device and mode. TransformUDFRxtoDeviceRx walks
 * every display setting of that definition and fills each one from the UDF value, from the
 * patient's previous Rx, or from the definition's own value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.DAL.Interface.Prescription;
using Encore.DI;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V6;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Encore.BL.DeviceDefinition.Parser;

namespace Encore.BL.PrescriptionConversion
{
    /// <summary>
    /// Has no fields, so each call is independent of the others. The two public overloads differ
    /// only in where their inputs come from, and both finish in the same private Convert.
    /// </summary>
    internal class MerlinHTSeriesConverter : IUDFToRxConverter
    {
        /// <summary>
        /// Reads only the last pair enumerated from ptd.Sessions.Sessions. Earlier sessions play no
        /// part in the result.
        /// </summary>
        public DeviceRxData Convert(int patientID, PatientTherapyDeviceData ptd, DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            // On an empty session collection, LastOrDefault yields a default KeyValuePair whose
            // Value is null, which the next check turns into a null result.
            KeyValuePair<DateTime, TherapySession> lastSession = ptd.Sessions.Sessions.LastOrDefault();
            if (lastSession.Value == null)
                return null;

            // Key.Date drops the time of day, so the interaction time is midnight of the session's
            // date, shifted to UTC by timeZoneOffSet. For example, a session keyed at 14:30
            // becomes 00:00 of the same day before the shift. The other overload keeps the full
            // EndTime instead.
            var interactionTime = lastSession.Key.Date.ToUTCTime(timeZoneOffSet);

            // The session's own TherapyMode and Prescription dictionary are used, while model and
            // serial numbers come from the device data as a whole.
            return Convert(patientID, patientsPreviousRx, interactionTime, lastSession.Value.TherapyMode, ptd.ModelNumber, ptd.SerialNumber, lastSession.Value.Prescription);
        }

        /// <summary>
        /// Same result as the other overload, but the inputs come from a single session record
        /// rather than from a device's session list.
        /// </summary>
        public DeviceRxData Convert(int patientID, SessionInfo sessionInfo, DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            // This is a direct cast, so any SessionInfo that is not a SessionInfoV6 throws
            // InvalidCastException here instead of returning null.
            var s = (SessionInfoV6)sessionInfo;

            // Uses the session end time, time of day included, as the interaction time.
            var interactionTime = s.EndTime.ToUTCTime(timeZoneOffSet);

            // Model and serial numbers come from the session record itself here.
            return Convert(patientID, patientsPreviousRx, interactionTime, s.TherapyMode, s.DeviceModelNumber, s.DeviceSerialNumber, s.Prescription);
        }

        /// <summary>
        /// Returns a new Rx, or null when the UDF prescription is empty or the model number has no
        /// device code. The previous Rx is only a fallback source for values the UDF lacks.
        /// </summary>
        private DeviceRxData Convert(int patientID, DeviceRxData patientsPreviousRx, DateTime interactionTime, TherapyModes therapyMode, string modelNumber, string serialNumber, Dictionary<string, string> udfPrescription)
        {
            // TransformUDFRxtoDeviceRx indexes patientsPreviousRx.DeviceRxSettings[0] without
            // checking. These branches call CreatePrescription, the same call newRxData relies on
            // below before its DeviceRxSettings[0] is used, so that the index can be read.
            if (patientsPreviousRx == null)
            {
                patientsPreviousRx = new DeviceRxData();
                patientsPreviousRx.CreatePrescription();
            }
            else if (patientsPreviousRx.DeviceRxSettings.Count == 0)
            {
                // When the caller passes an Rx with an empty settings list, CreatePrescription is
                // called on the caller's own object. That object is therefore changed even if this
                // method returns null afterwards.
                patientsPreviousRx.CreatePrescription();
            }

            // An empty UDF prescription gives null rather than an Rx built only from previous or
            // definition values.
            if (udfPrescription.Count == 0)
            {
                return null;
            }

            // Resolved by name from the DI container on every call. The cast throws if the
            // registered object does not implement IDeviceSupportDataAccess.
            IDeviceSupportDataAccess dataAccess = (IDeviceSupportDataAccess)DIContext.GetObject("DeviceSupportDataAccess");

            // A model number with no known device code (null or empty) ends the conversion with
            // null.
            string deviceCode = dataAccess.GetDeviceCodeFromUnitModelNumber(modelNumber);

            if (string.IsNullOrEmpty(deviceCode))
            {
                return null;
            }

            // The therapy mode is mapped to a UnitModes value, and the integer of that value is
            // passed as the database ID for the mode lookup.
            UnitModes mode = TherapyModeUtilities.MapTherapyModes(therapyMode);

            string unitMode;
            string unitModeAttribute;
            // Fills both strings through out parameters. They are used twice: as the Mode and
            // ModeAttribute settings, and to select the UI definition.
            dataAccess.GetModeAndModeAttributeFromDBID((int)mode, out unitMode, out unitModeAttribute);

            // A fresh Rx is always built. The previous Rx is never returned, and the conversion
            // below only reads from it.
            DeviceRxData newRxData = new DeviceRxData();
            newRxData.CreatePrescription();

            newRxData.PatientID = patientID;
            DeviceRxSetting modeSetting = new DeviceRxSetting("Mode", typeof(string), unitMode);
            DeviceRxSetting modeAttributeSetting = new DeviceRxSetting("ModeAttribute", typeof(string), unitModeAttribute);
            // Mode and ModeAttribute are added directly rather than through the definition walk,
            // so they are in the first settings set whatever the definition lists.
            newRxData.DeviceRxSettings[0].Add(modeSetting.ID, modeSetting);
            newRxData.DeviceRxSettings[0].Add(modeAttributeSetting.ID, modeAttributeSetting);

            // The device code found above identifies the device on the Rx. The serial number is
            // stored on its Equipment.
            newRxData.Device = deviceCode;
            newRxData.InteractionTime = interactionTime;
            // CircuitType is fixed at "NA", and the same "NA" is passed as the circuit argument
            // when the definition is loaded below, keeping the two consistent.
            newRxData.CircuitType = "NA";
            newRxData.Equipment.SerialNumber = serialNumber;

            // The definition is chosen by device code, circuit, mode and mode attribute. Its
            // display settings decide exactly which further settings the new Rx will contain.
            DeviceUIPrescriptionDefinition uiDefintion = DeviceDefinitionUtilities.GetDeviceDefinition(typeof(DeviceDefinitionBO),
                deviceCode, "NA", unitMode, unitModeAttribute);

            // Runs after Mode and ModeAttribute are added and after the previous Rx has been given
            // a first settings set, which the fallbacks read.
            TransformUDFRxtoDeviceRx(udfPrescription, uiDefintion, patientsPreviousRx, newRxData);

            // Marks the result as created from therapy data and sets its state to Production once
            // all settings are filled.
            newRxData.PrescriptionType = PrescriptionTypes.AddedFromTherapyData;
            newRxData.RxState = PrescriptionState.Production;

            return newRxData;
        }

        /// <summary>
        /// Appends one setting to newRxData.DeviceRxSettings[0] for each display setting in
        /// uiDefintion. It reads udfPrescription and patientsPreviousRx but never changes them.
        /// Each setting is worked out on its own, with no dependency on the others.
        /// </summary>
        private void TransformUDFRxtoDeviceRx(Dictionary<string, string> udfPrescription, DeviceUIPrescriptionDefinition uiDefintion, DeviceRxData patientsPreviousRx, DeviceRxData newRxData)
        {
            // Every display setting of every group is visited, and each produces one entry in the
            // new Rx, even when no value is found for it.
            foreach (var displaySettingsGroup in uiDefintion.DisplaySettingsGroups.Values)
            {
                foreach (var displaySetting in displaySettingsGroup.DisplaySettings)
                {
                    // ID and ValueType are copied from the definition. CurrentValue starts as
                    // null, and cases that find no UDF key and have no fallback leave it null.
                    DeviceRxSetting newTherapySetting = new DeviceRxSetting();
                    newTherapySetting.ID = displaySetting.Id;
                    newTherapySetting.ValueType = displaySetting.ValueType;
                    newTherapySetting.CurrentValue = null;
                    string udfValue;

                    // Maps each definition ID to a UDF key name, which often differs: for example,
                    // CPAP reads CPAPPressure. There are three kinds of case. Some read the UDF
                    // only and leave null when the key is missing. Some read the UDF, then the
                    // previous Rx, then the definition's value. The default branch never reads the
                    // UDF.
                    switch (displaySetting.Id)
                    {
                        // Pressures parse as decimal with the invariant culture, so "12.5" is 12.5
                        // whatever the server's locale. A non-numeric value throws FormatException
                        // and aborts the whole conversion.
                        case "CPAP":
                            if (udfPrescription.TryGetValue("CPAPPressure", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        // IPAP and EPAP follow the same pattern as CPAP, with a Pressure suffix on
                        // the UDF key and no fallback.
                        case "IPAP":
                            if (udfPrescription.TryGetValue("IPAPPressure", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "EPAP":
                            if (udfPrescription.TryGetValue("EPAPPressure", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        // Two words, matched case-insensitively, become sentinel numbers: "off"
                        // gives 0 and "AUTO" gives -1. Anything else must be an integer string, so
                        // "12" gives 12 and "12.5" throws.
                        case "BreathRate":
                            if (udfPrescription.TryGetValue("BreathRate", out udfValue))
                            {
                                if (string.Equals(udfValue, "Off", StringComparison.OrdinalIgnoreCase))
                                    newTherapySetting.CurrentValue = 0;
                                else if (string.Equals(udfValue, "Auto", StringComparison.OrdinalIgnoreCase))
                                    newTherapySetting.CurrentValue = -1;
                                else
                                    newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            }
                            break;
                        // A missing InspiratoryTime falls back to the previous Rx's
                        // TimedInspiration, then to the definition's own CurrentValue. This
                        // three-step fallback repeats in many of the cases below.
                        case "TimedInspiration":
                            if (udfPrescription.TryGetValue("InspiratoryTime", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("TimedInspiration"))
                                    newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["TimedInspiration"].CurrentValue;
                                else
                                    newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;
                        // The IPAP limits have no fallback, so a missing key leaves the setting
                        // null.
                        case "MaxIPAP":
                            if (udfPrescription.TryGetValue("IPAPMaxPressure", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "MinIPAP":
                            if (udfPrescription.TryGetValue("IPAPMinPressure", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "MaxPressure":             //v6 and PP R01 v1.0 mode parameter name inconsistent: "MaximumPressure" v6 and "MaxPressure" PR 
                            if (udfPrescription.TryGetValue("MaximumPressure", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        // The EPAP limits read EPAPMin and EPAPMax, and a missing key leaves them
                        // null.
                        case "MinEPAP":
                            if (udfPrescription.TryGetValue("EPAPMin", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "MaxEPAP":
                            if (udfPrescription.TryGetValue("EPAPMax", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        // The pressure support limits read PSMin and PSMax as decimals, also
                        // without a fallback.
                        case "MinPressureSupport":
                            if (udfPrescription.TryGetValue("PSMin", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "MaxPressureSupport":
                            if (udfPrescription.TryGetValue("PSMax", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        // Known method names map case-sensitively: Classic gives 2, SystemOne
                        // gives 1 and HeatedTube gives 0. An unknown name falls back to the
                        // previous Rx or the definition value. A missing key, unlike in most
                        // fallback cases, leaves null.
                        case "HumidificationMode":
                            if (udfPrescription.TryGetValue("HumidificationMethod", out udfValue))
                            {
                                switch (udfValue)
                                {
                                    case "Classic":
                                        newTherapySetting.CurrentValue = 2;
                                        break;
                                    case "SystemOne":
                                        newTherapySetting.CurrentValue = 1;
                                        break;
                                    case "HeatedTube":
                                        newTherapySetting.CurrentValue = 0;
                                        break;
                                    default:
                                        if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("HumidificationMode"))
                                            newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["HumidificationMode"].CurrentValue;
                                        else
                                            newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                                        break;
                                }
                            }
                            break;
                        // The humidifier level parses as an integer. A missing key falls back to
                        // the previous Rx, then the definition value.
                        case "HumidifierSetting":
                            {
                                if (udfPrescription.TryGetValue("HumidifierSetting", out udfValue))
                                    newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                                else
                                {
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("HumidifierSetting"))
                                        newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["HumidifierSetting"].CurrentValue;
                                    else
                                        newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                                }
                            }
                            break;
                        // The definition's TubeTemp is filled from the UDF key HeatedTubeSetting
                        // and parses as an integer.
                        case "TubeTemp":
                            {
                                if (udfPrescription.TryGetValue("HeatedTubeSetting", out udfValue))
                                    newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                                else
                                {
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("TubeTemp"))
                                        newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["TubeTemp"].CurrentValue;
                                    else
                                        newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                                }
                            }
                            break;
                        // A present value is used only when it parses to more than zero. "0" or a
                        // negative number is treated like a missing key, so "0" keeps the previous
                        // Rx's HumidityLevel. The value is parsed twice, and a non-numeric string
                        // throws on the first parse.
                        case "HumidityLevel":
                            {
                                var doesKeyExists = udfPrescription.TryGetValue("HumidityLevelSetting", out udfValue);

                                if (doesKeyExists && System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture) > 0)
                                    newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                                else
                                {
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("HumidityLevel"))
                                        newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["HumidityLevel"].CurrentValue;
                                    else
                                        newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                                }
                            }
                            break;
                        case "MaskResistance":
                            {
                                // Mask resistance reads the UDF key SystemOneMaskResistance as an
                                // integer, with the usual fallback.
                                if (udfPrescription.TryGetValue("SystemOneMaskResistance", out udfValue))
                                    newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                                else
                                {
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("MaskResistance"))
                                        newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["MaskResistance"].CurrentValue;
                                    else
                                        newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                                }
                            }
                            break;
                        case "MaskResistanceLock":
                            {
                                // Lock flags arrive as boolean text. "True" or "false", in any
                                // case, becomes 1 or 0 through ToBoolean then ToInt32. Any other
                                // text throws FormatException.
                                if (udfPrescription.TryGetValue("SystemOneMaskResistanceLock", out udfValue))
                                    newTherapySetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(udfValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                                else
                                {
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("MaskResistanceLock"))
                                        newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["MaskResistanceLock"].CurrentValue;
                                    else
                                        newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                                }
                            }
                            break;
                        // The tubing type is an integer code taken as it stands, with the usual
                        // fallback.
                        case "TubingType":
                            if (udfPrescription.TryGetValue("TubingType", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("TubingType"))
                                    newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["TubingType"].CurrentValue;
                                else
                                    newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;
                        case "TubingTypeLock":
                            // Same boolean-to-1/0 conversion as the mask resistance lock.
                            if (udfPrescription.TryGetValue("TubingTypeLock", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(udfValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("TubingTypeLock"))
                                    newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["TubingTypeLock"].CurrentValue;
                                else
                                    newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;
                        // The alarm cases share one pattern. "OFF" in any case stores 0, meaning
                        // disabled; otherwise the text must be an integer. A missing key falls
                        // back to the previous Rx, then the definition value.
                        case "DisconnectAlarm":
                            if (udfPrescription.TryGetValue("PatientDisconnectAlarm", out udfValue))
                            {
                                if (!string.Equals(udfValue, "OFF", StringComparison.OrdinalIgnoreCase))
                                    newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                                else
                                    //if disabled, apply zero
                                    newTherapySetting.CurrentValue = 0;
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("DisconnectAlarm"))
                                    newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["DisconnectAlarm"].CurrentValue;
                                else
                                    newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;
                        case "ApneaAlarm":
                            // Same pattern as the disconnect alarm.
                            if (udfPrescription.TryGetValue("ApneaAlarm", out udfValue))
                            {
                                if (!string.Equals(udfValue, "OFF", StringComparison.OrdinalIgnoreCase))
                                    newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                                else
                                    //if disabled, apply zero
                                    newTherapySetting.CurrentValue = 0;
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("ApneaAlarm"))
                                    newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["ApneaAlarm"].CurrentValue;
                                else
                                    newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;
                        case "LowMinuteVentilationAlarm":
                            // Same OFF-or-integer pattern.
                            if (udfPrescription.TryGetValue("LowMinuteVentilationAlarm", out udfValue))
                            {
                                if (!string.Equals(udfValue, "OFF", StringComparison.OrdinalIgnoreCase))
                                    newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                                else
                                    //if disabled, apply zero
                                    newTherapySetting.CurrentValue = 0;
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("LowMinuteVentilationAlarm"))
                                    newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["LowMinuteVentilationAlarm"].CurrentValue;
                                else
                                    newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;
                        case "HighBreathRateAlarm":
                            // The UDF calls this alarm HighRespiratoryRateAlarm, while the
                            // definition ID is HighBreathRateAlarm.
                            if (udfPrescription.TryGetValue("HighRespiratoryRateAlarm", out udfValue))
                            {
                                if (!string.Equals(udfValue, "OFF", StringComparison.OrdinalIgnoreCase))
                                    newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                                else
                                    //if disabled, apply zero
                                    newTherapySetting.CurrentValue = 0;
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("HighBreathRateAlarm"))
                                    newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["HighBreathRateAlarm"].CurrentValue;
                                else
                                    newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;
                        // Unlike the other alarms, the UDF value becomes an on/off flag only. Any
                        // value other than "OFF", for example "300", stores 1 and is never parsed.
                        case "LowTidalVolumeAlarm":
                            if (udfPrescription.TryGetValue("LowTidalVolumeAlarm", out udfValue))
                            {
                                if (!string.Equals(udfValue, "OFF", StringComparison.OrdinalIgnoreCase))
                                    newTherapySetting.CurrentValue = 1;
                                else
                                    //if disabled, apply zero
                                    newTherapySetting.CurrentValue = 0;
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("LowTidalVolumeAlarm"))
                                    newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["LowTidalVolumeAlarm"].CurrentValue;
                                else
                                    newTherapySetting.CurrentValue = displaySetting.CurrentValue;

                            }
                            break;
                        // The flex comfort level and its lock come from FlexComfort and
                        // FlexComfortLock. Neither has a fallback, so missing keys leave null.
                        case "BiFlexSetting":
                            if (udfPrescription.TryGetValue("FlexComfort", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "BiFlexLock":
                            if (udfPrescription.TryGetValue("FlexComfortLock", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(udfValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            break;
                        // The rise time and its lock likewise have no fallback. The lock uses the
                        // same boolean-to-1/0 conversion.
                        case "RiseTimeSetting":
                            if (udfPrescription.TryGetValue("RiseTime", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            break;
                        case "RiseTimeLock":
                            if (udfPrescription.TryGetValue("RiseTimeLock", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(udfValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            break;
                        // Recognized trigger names map case-sensitively to 0, 1 and 2. Any other
                        // name, like a missing key, leaves the setting null.
                        case "TriggerType":
                            if (udfPrescription.TryGetValue("TriggerType", out udfValue))
                            {
                                switch (udfValue)
                                {
                                    case "AutoTrak":
                                        newTherapySetting.CurrentValue = 0;
                                        break;
                                    case "AutoTrakSensitive":
                                        newTherapySetting.CurrentValue = 1;
                                        break;
                                    case "FlowTrigger":
                                        newTherapySetting.CurrentValue = 2;
                                        break;
                                }
                            }
                            break;
                        case "FlowTriggerSensitivity":
                            // The sensitivity parses as an integer, with the usual
                            // previous-Rx-then-definition fallback.
                            if (udfPrescription.TryGetValue("FlowTriggerSensitivity", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("FlowTriggerSensitivity"))
                                    newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["FlowTriggerSensitivity"].CurrentValue;
                                else
                                    newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;
                        case "FlowCycleSensitivity":
                            // Same integer parse and fallback as the flow trigger sensitivity.
                            if (udfPrescription.TryGetValue("FlowCycleSensitivity", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("FlowCycleSensitivity"))
                                    newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["FlowCycleSensitivity"].CurrentValue;
                                else
                                    newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;
                        // RampEnabled and RampTime both read the UDF RampTime key. "Disabled" in
                        // any case gives RampEnabled 0, and any other text, numeric or not, gives
                        // 1. A missing key leaves null.
                        case "RampEnabled":
                            if (udfPrescription.TryGetValue("RampTime", out udfValue))
                            {
                                if (string.Equals(udfValue, "Disabled", StringComparison.OrdinalIgnoreCase))
                                    newTherapySetting.CurrentValue = 0;
                                else
                                    newTherapySetting.CurrentValue = 1;
                            }
                            break;
                        // For "Disabled", the ramp time is kept from the previous Rx or the
                        // definition rather than set to zero. Otherwise the text is parsed as an
                        // integer with the current culture, so "20" gives 20. A missing key leaves
                        // null.
                        case "RampTime":
                            if (udfPrescription.TryGetValue("RampTime", out udfValue))
                            {
                                if (string.Equals(udfValue, "Disabled", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("RampTime"))
                                        newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["RampTime"].CurrentValue;
                                    else
                                        newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                else
                                    newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue);
                            }
                            break;
                        // The ramp start pressure is a decimal, with the usual fallback.
                        case "RampStartPressure":
                            if (udfPrescription.TryGetValue("RampStartPressure", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("RampStartPressure"))
                                    newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["RampStartPressure"].CurrentValue;
                                else
                                    newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;
                        // The UDF key is spelled AVAPSrate, differing in case from the setting ID.
                        // The value parses as a decimal, with no fallback.
                        case "AVAPSRate":
                            if (udfPrescription.TryGetValue("AVAPSrate", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            break;
                        // The target tidal volume must be an integer string, and a missing key
                        // leaves null.
                        case "TidalVolume":
                            if (udfPrescription.TryGetValue("TargetTidalVolume", out udfValue))
                                newTherapySetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            break;
                        // Any ID not named above is never read from the UDF. It keeps the previous
                        // Rx's value when that Rx has the same ID, otherwise the definition's own
                        // CurrentValue.
                        default:
                            if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(displaySetting.Id))
                                newTherapySetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][displaySetting.Id].CurrentValue;
                            else
                                newTherapySetting.CurrentValue = displaySetting.CurrentValue;
                            break;
                    }

                    // The setting is added even when CurrentValue is still null, so the new Rx
                    // gets one entry per display setting ID.
                    newRxData.DeviceRxSettings[0].Add(newTherapySetting.ID, newTherapySetting);
                }
            }
        }
    }
}
