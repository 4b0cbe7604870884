/*
 * Builds a device prescription from the string key/value prescription in a session, taken either
 * from the last session of a therapy data record or from a single session record. Both public
 * Convert overloads reduce their input to an interaction time, a therapy mode, a model number and
 * the dictionary, then call the private Convert. That method resolves the device code and the mode
 * strings through the device-support data access and loads the matching device definition.
 * TransformUDFRxtoDeviceRx then walks every display setting of that definition, writing one
 * setting per display setting into settings group 0 and translating the dictionary's key names and
 * value spellings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.BL.DeviceDefinition.Parser;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.DI;
using Encore.Utilities;
using PTD = Zentevik.Obtedex.TherapyDataContainers.PTD;
using PSTD = Zentevik.Obtedex.TherapyDataContainers.PSTD;
using System.Globalization;

namespace Encore.BL.PrescriptionConversion
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of conversions;
    /// PrescriptionConverter.GetConverter creates a new one on each call.
    /// </summary>
    class OmnilabConverter : IUDFToRxConverter
    {
        /// <summary>
        /// The prescription dictionary and therapy mode come from the chosen session, while the
        /// model number comes from the record itself.
        /// </summary>
        public DeviceRxData Convert(int patientID, PTD.PatientTherapyDeviceData ptd, DeviceRxData patientsPreviousRx,
           double timeZoneOffSet)
        {
            // Sessions are taken in their stored order and the last one is treated as the latest.
            // With no sessions, LastOrDefault yields a default pair whose Value is null, and
            // null is returned.
            var latestSession = ptd.Sessions.Sessions.LastOrDefault();
            var sessionInfo = latestSession.Value;
            if (sessionInfo == null)
            {
                return null;
            }
            // The session's key time goes through ConvertToLocalThenUTCTime with the caller's
            // offset and becomes the prescription's interaction time.
            var interactionTimeUTC = PrescriptionConverter.ConvertToLocalThenUTCTime(latestSession.Key, timeZoneOffSet);

            return Convert(patientID, interactionTimeUTC, sessionInfo.TherapyMode, ptd.ModelNumber,
                sessionInfo.Prescription);
        }

        /// <summary>
        /// Every field is read through a cast to SessionInfoV6, so the session must be of that type
        /// or the cast throws InvalidCastException. Here the session's EndTime becomes the
        /// interaction time.
        /// </summary>
        public DeviceRxData Convert(int patientID, PSTD.SessionInfo sessionInfo, DeviceRxData patientsPreviousRx,
            double timeZoneOffSet)
        {
            var interactionTimeUTC = PrescriptionConverter.ConvertToLocalThenUTCTime(
                ((PSTD.V6.SessionInfoV6)sessionInfo).EndTime, timeZoneOffSet);

            return Convert(patientID, interactionTimeUTC,
                ((PSTD.V6.SessionInfoV6)sessionInfo).TherapyMode,
                ((PSTD.V6.SessionInfoV6)sessionInfo).DeviceModelNumber,
                ((PSTD.V6.SessionInfoV6)sessionInfo).Prescription);
        }
        /// <summary>
        /// Returns null, with nothing built, when the dictionary is empty or the model number gives
        /// no device code. Otherwise it returns a new prescription whose group 0 holds Mode,
        /// ModeAttribute and one setting per display setting of the definition.
        /// </summary>
        private DeviceRxData Convert(int patientID, DateTime interactionTime, Zentevik.Obtedex.TherapyDataContainers.TherapyModes therapyMode,
            string modelNumber, Dictionary<string, string> udfPrescription)
        {

            // An empty dictionary yields null before any data access lookup is made.
            if (udfPrescription.Count == 0)
            {
                return null;
            }

            // The data access is resolved by name from the DI context on each call and cast to its
            // interface.
            IDeviceSupportDataAccess dataAccess =
                (IDeviceSupportDataAccess)DIContext.GetObject("DeviceSupportDataAccess");

            // A null or empty device code means no code was found for this model number, and no
            // prescription is produced.
            var rxDataDeviceCode = dataAccess.GetDeviceCodeFromUnitModelNumber(modelNumber);

            if (string.IsNullOrEmpty(rxDataDeviceCode))
            {
                return null;
            }

            var mode = TherapyModeUtilities.MapTherapyModes(therapyMode);


            // Back-up and CPAP-ramp modes are folded into dual-level before the database lookup,
            // so they get dual-level's mode strings and device definition. For example, a session
            // in BackUp yields the same Mode, ModeAttribute and display settings as one in
            // DualLevel.
            if (mode == UnitModes.BackUp || mode == UnitModes.CPAPRamp)
            {
                mode = UnitModes.DualLevel;
            }

            string rxDataMode, rxDataModeAttribute;
            // The enum value cast to int is the database ID. The two out strings become both the
            // Mode and ModeAttribute settings and two of the keys for the device definition lookup
            // below.
            dataAccess.GetModeAndModeAttributeFromDBID((int)mode, out rxDataMode, out rxDataModeAttribute);

            DeviceRxData newRxData = new DeviceRxData();

            //Initialize for Default Group.
            newRxData.AddSettingsGroup();

            newRxData.PatientID = patientID;

            // Mode and ModeAttribute go into group 0 first; TransformUDFRxtoDeviceRx later adds
            // the mapped settings to the same group, keyed by their IDs.
            var modeSetting = new DeviceRxSetting("Mode", typeof(string), rxDataMode);
            var modeAttributeSetting = new DeviceRxSetting("ModeAttribute", typeof(string), rxDataModeAttribute);

            newRxData.DeviceRxSettings[0].Add(modeSetting.ID, modeSetting);
            newRxData.DeviceRxSettings[0].Add(modeAttributeSetting.ID, modeAttributeSetting);
            newRxData.Device = rxDataDeviceCode;
            newRxData.InteractionTime = interactionTime;
            // The circuit type is fixed to NA, and the same NA is passed to the definition lookup
            // so that the two stay in step.
            newRxData.CircuitType = "NA";

            // The definition chosen by device code, circuit type, mode and attribute decides which
            // settings the prescription contains. Dictionary entries that no display setting reads
            // are dropped.
            var newRxDefinition = DeviceDefinitionUtilities.GetDeviceDefinition(
                typeof(DeviceDefinitionBO),
                rxDataDeviceCode, "NA", rxDataMode, rxDataModeAttribute);

            // Fills group 0 from the dictionary and sets the prescription type and state;
            // newRxData is not changed after this call.
            TransformUDFRxtoDeviceRx(udfPrescription, newRxDefinition, newRxData);

            return newRxData;
        }
        
        /// <summary>
        /// Each display setting, whatever display group it sits in, produces exactly one
        /// DeviceRxSetting with its ID and value type, so all display groups are flattened into
        /// group 0. A case reads a dictionary key that is often named differently from the ID. When
        /// that key is absent, some IDs are left with a null value and others copy the definition's
        /// CurrentValue. IDs with no case always copy the definition's value. Numbers parse with
        /// the invariant culture, and a string that Convert cannot parse throws FormatException,
        /// which ends the whole conversion.
        /// </summary>
        private void TransformUDFRxtoDeviceRx(Dictionary<string, string> udfPrescription, DeviceUIPrescriptionDefinition uiDefintion,
            DeviceRxData newRxData)
        {
            foreach (DeviceDisplaySettingGroup displaySettingGroup in uiDefintion.DisplaySettingsGroups.Values)
            {
                foreach (DeviceDisplaySetting displaySetting in displaySettingGroup.DisplaySettings)
                {
                    // CurrentValue starts as null, so a case that finds no key and has no else
                    // branch leaves the setting present but empty.
                    DeviceRxSetting mappedSetting = new DeviceRxSetting
                    {
                        ID = displaySetting.Id,
                        ValueType = displaySetting.ValueType,
                        CurrentValue = null
                    };

                    string udfPrescriptionValue;

                    switch (displaySetting.Id)
                    {
                        // The pressure cases from here through MinPressure have no else branch, so
                        // a missing key leaves null rather than the definition's default. Example:
                        // CPAPPressure 8.5 gives CPAP 8.5 as a decimal, and a dictionary without
                        // that key gives CPAP null.
                        case "CPAP":
                            if (udfPrescription.TryGetValue("CPAPPressure", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        case "IPAP":
                            if (udfPrescription.TryGetValue("IPAPPressure", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        case "EPAP":
                            if (udfPrescription.TryGetValue("EPAPPressure", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        // Off and Auto are matched without regard to case and stored as 0 and -1.
                        // Any other value must be a whole number: 12 gives 12, but 12.5 throws
                        // FormatException. A missing key leaves null.
                        case "BreathRate":
                            if (udfPrescription.TryGetValue("BreathRate", out udfPrescriptionValue))
                            {
                                if (udfPrescriptionValue.Equals("Off", StringComparison.OrdinalIgnoreCase))
                                {
                                    mappedSetting.CurrentValue = 0;
                                }
                                else if (udfPrescriptionValue.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                                {
                                    mappedSetting.CurrentValue = -1;
                                }
                                else
                                {
                                    mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                                }
                            }
                            break;

                        // Unlike the pressure cases, a missing InspiratoryTime falls back to the
                        // definition's current value.
                        case "TimedInspiration":
                            if (udfPrescription.TryGetValue("InspiratoryTime", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        case "MaxIPAP":
                            if (udfPrescription.TryGetValue("IPAPMaxPressure", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        case "MinIPAP":
                            if (udfPrescription.TryGetValue("IPAPMinPressure", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        case "MaxPressure":
                            if (udfPrescription.TryGetValue("MaximumPressure", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        case "MinEPAP":
                            if (udfPrescription.TryGetValue("EPAPMin", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        case "MaxEPAP":
                            if (udfPrescription.TryGetValue("EPAPMax", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        case "MinPressureSupport":
                            if (udfPrescription.TryGetValue("PSMin", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        case "MaxPressureSupport":
                            if (udfPrescription.TryGetValue("PSMax", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;
                        case "MinPressure":
                            if (udfPrescription.TryGetValue("MinimumPressure", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;
                        // The inner string switch is case-sensitive. Classic gives 2, SystemOne
                        // gives 1 and HeatedTube gives 0. Any other spelling, such as classic,
                        // takes the definition's value, while a missing key leaves null.
                        case "HumidificationMode":
                            if (udfPrescription.TryGetValue("HumidificationMethod", out udfPrescriptionValue))
                            {
                                switch (udfPrescriptionValue)
                                {
                                    case "Classic":
                                        mappedSetting.CurrentValue = 2;
                                        break;

                                    case "SystemOne":
                                        mappedSetting.CurrentValue = 1;
                                        break;

                                    case "HeatedTube":
                                        mappedSetting.CurrentValue = 0;
                                        break;

                                    default:
                                        mappedSetting.CurrentValue = displaySetting.CurrentValue;
                                        break;
                                }
                            }
                            break;

                        // From here through MaskResistance, a missing key falls back to the
                        // definition's value.
                        case "HumidifierSetting":
                            if (udfPrescription.TryGetValue("HumidifierSetting", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        case "TubeTemp":
                            if (udfPrescription.TryGetValue("HeatedTubeSetting", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        // Only positive levels are taken: 3 gives 3, while 0 or a negative number
                        // keeps the definition's value. The && skips the parse when the key is
                        // missing, and the value is parsed a second time when it is stored.
                        case "HumidityLevel":
                            var hasHumidityLevel = udfPrescription.TryGetValue("HumidityLevelSetting", out udfPrescriptionValue);
                            if (hasHumidityLevel && System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture) > 0)
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        case "MaskResistance":
                            if (udfPrescription.TryGetValue("SystemOneMaskResistance", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        // The text is parsed as a boolean and stored as 1 or 0, so True gives 1
                        // and false gives 0, with case ignored. Any other text, including 1,
                        // throws FormatException.
                        case "MaskResistanceLock":
                            if (udfPrescription.TryGetValue("SystemOneMaskResistanceLock", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(udfPrescriptionValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        case "TubingType":
                            if (udfPrescription.TryGetValue("TubingType", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        // This uses the same boolean-to-1-or-0 rule as MaskResistanceLock.
                        case "TubingTypeLock":
                            if (udfPrescription.TryGetValue("TubingTypeLock", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(udfPrescriptionValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        // DisconnectAlarm, ApneaAlarm, LowMinuteVentilationAlarm and
                        // HighBreathRateAlarm share one rule. OFF in any case gives 0, any other
                        // value is parsed as an integer, and a missing key keeps the definition's
                        // value. For example, 30 gives 30 and off gives 0.
                        case "DisconnectAlarm":
                            if (udfPrescription.TryGetValue("PatientDisconnectAlarm", out udfPrescriptionValue))
                            {
                                if (udfPrescriptionValue.Equals("OFF", StringComparison.OrdinalIgnoreCase))
                                {
                                    mappedSetting.CurrentValue = 0;
                                }
                                else
                                {
                                    mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                                }
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        case "ApneaAlarm":
                            if (udfPrescription.TryGetValue("ApneaAlarm", out udfPrescriptionValue))
                            {
                                if (udfPrescriptionValue.Equals("OFF", StringComparison.OrdinalIgnoreCase))
                                {
                                    mappedSetting.CurrentValue = 0;
                                }
                                else
                                {
                                    mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                                }
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        case "LowMinuteVentilationAlarm":
                            if (udfPrescription.TryGetValue("LowMinuteVentilationAlarm", out udfPrescriptionValue))
                            {
                                if (udfPrescriptionValue.Equals("OFF", StringComparison.OrdinalIgnoreCase))
                                {
                                    mappedSetting.CurrentValue = 0;
                                }
                                else
                                {
                                    mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                                }
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        case "HighBreathRateAlarm":
                            if (udfPrescription.TryGetValue("HighRespiratoryRateAlarm", out udfPrescriptionValue))
                            {
                                if (udfPrescriptionValue.Equals("OFF", StringComparison.OrdinalIgnoreCase))
                                {
                                    mappedSetting.CurrentValue = 0;
                                }
                                else
                                {
                                    mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                                }
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        // Here any value other than OFF becomes 1, so the setting records only
                        // whether the alarm is on and the value itself is discarded.
                        case "LowTidalVolumeAlarm":
                            if (udfPrescription.TryGetValue("LowTidalVolumeAlarm", out udfPrescriptionValue))
                            {
                                if (udfPrescriptionValue.Equals("OFF", StringComparison.OrdinalIgnoreCase))
                                {
                                    mappedSetting.CurrentValue = 0;
                                }
                                else
                                {
                                    mappedSetting.CurrentValue = 1;
                                }
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        // Unlike the other alarms, a missing LowSpO2Alarm key leaves null instead
                        // of the definition's value.
                        case "LowSpO2Alarm":
                            if (udfPrescription.TryGetValue("LowSpO2Alarm", out udfPrescriptionValue))
                            {
                                if (udfPrescriptionValue.Equals("OFF", StringComparison.OrdinalIgnoreCase))
                                {
                                    mappedSetting.CurrentValue = 0;
                                }
                                else
                                {
                                    mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                                }
                            }
                            break;

                        // BiFlexSetting, CFlexSetting, CFlexPlusSetting and AFlexSetting all read
                        // FlexComfort, so whichever of them the definition lists gets the same
                        // number. A missing key leaves null.
                        case "BiFlexSetting":
                            if (udfPrescription.TryGetValue("FlexComfort", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        // A missing RiseTime key leaves null.
                        case "RiseTimeSetting":
                            if (udfPrescription.TryGetValue("RiseTime", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        case "CFlexSetting":
                            if (udfPrescription.TryGetValue("FlexComfort", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        case "CFlexPlusSetting":
                            if (udfPrescription.TryGetValue("FlexComfort", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        case "AFlexSetting":
                            if (udfPrescription.TryGetValue("FlexComfort", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        // Only three exact, case-sensitive spellings map to values: AutoTrak gives
                        // 0, AutoTrakSensitive gives 1 and FlowTrigger gives 2. Any other string
                        // leaves null, just as a missing key does, because there is no default
                        // branch.
                        case "TriggerType":
                            if (udfPrescription.TryGetValue("TriggerType", out udfPrescriptionValue))
                            {
                                switch (udfPrescriptionValue)
                                {
                                    case "AutoTrak":
                                        mappedSetting.CurrentValue = 0;
                                        break;

                                    case "AutoTrakSensitive":
                                        mappedSetting.CurrentValue = 1;
                                        break;

                                    case "FlowTrigger":
                                        mappedSetting.CurrentValue = 2;
                                        break;
                                }
                            }
                            break;

                        // Both sensitivity cases fall back to the definition's value when their
                        // key is missing.
                        case "FlowTriggerSensitivity":
                            if (udfPrescription.TryGetValue("FlowTriggerSensitivity", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        case "FlowCycleSensitivity":
                            if (udfPrescription.TryGetValue("FlowCycleSensitivity", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        // RampEnabled and RampTime both read the RampTime key. Disabled, with case
                        // ignored, gives RampEnabled 0 and leaves RampTime at the definition's
                        // value. Any other value gives RampEnabled 1 and is parsed into RampTime,
                        // so 15 yields 1 and 15. A missing key leaves both settings null.
                        case "RampEnabled":
                            if (udfPrescription.TryGetValue("RampTime", out udfPrescriptionValue))
                            {
                                if (udfPrescriptionValue.Equals("Disabled", StringComparison.OrdinalIgnoreCase))
                                {
                                    mappedSetting.CurrentValue = 0;
                                }
                                else
                                {
                                    mappedSetting.CurrentValue = 1;
                                }      
                            }
                            break;
                        case "RampTime":
                            if (udfPrescription.TryGetValue("RampTime", out udfPrescriptionValue))
                            {
                                if (udfPrescriptionValue.Equals("Disabled", StringComparison.OrdinalIgnoreCase))
                                {
                                    mappedSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                else
                                {
                                    // This parse uses the current thread culture, not the
                                    // invariant culture used by the other cases.
                                    mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue);
                                }
                            }
                            break;

                        // A missing RampStartPressure keeps the definition's value.
                        case "RampStartPressure":
                            if (udfPrescription.TryGetValue("RampStartPressure", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            }
                            break;

                        // A missing AVAPS rate or target tidal volume leaves null; the tidal
                        // volume must parse as a whole number.
                        case "AVAPSRate":
                            if (udfPrescription.TryGetValue("AVAPSrate", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToDecimal(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        case "TidalVolume":
                            if (udfPrescription.TryGetValue("TargetTidalVolume", out udfPrescriptionValue))
                            {
                                mappedSetting.CurrentValue = System.Convert.ToInt32(udfPrescriptionValue, CultureInfo.InvariantCulture);
                            }
                            break;

                        default:
                            mappedSetting.CurrentValue = displaySetting.CurrentValue;
                            break;
                    }


                    // Each mapped setting is added to group 0 under its display setting ID, next
                    // to Mode and ModeAttribute.
                    newRxData.DeviceRxSettings[0].Add(mappedSetting.ID, mappedSetting);
                }
            }

            // The type and state are set once, after every display setting has been added.
            newRxData.PrescriptionType = PrescriptionTypes.UDF;
            newRxData.RxState = PrescriptionState.Completed;

        }
    }
}
