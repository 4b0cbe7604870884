/*
 * Turns a ventilator's raw prescription, a flat string-keyed dictionary taken from device therapy
 * data, into a DeviceRxData record shaped by the device's display definition. Both public Convert
 * overloads pull the session time, therapy mode, model number and prescription dictionary out of
 * their inputs and pass them to the private Convert. That method resolves the device code and mode
 * texts through the DeviceSupportDataAccess service from the DI container, seeds the first
 * settings group with Mode and ModeAttribute, and looks up the matching UI definition.
 * TransformUDFRxtoDeviceRx then walks every display setting in that definition, maps each ID to a
 * dictionary key and converts the text to a number, in many cases falling back to the definition's
 * own value. A null result from a Convert means nothing was built, because there was no session,
 * no prescription entries or no known device code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Encore.DataContainers;
using Encore.BL.DeviceDefinition.Parser;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers.Prescription;
using Encore.DI;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.BL.PrescriptionConversion
{
    /// <summary>
    /// Implements the IUDFToRxConverter contract and holds no fields, so each call builds a fresh
    /// DeviceRxData and calls share no state.
    /// </summary>
    internal class DreamStationVentConverter : IUDFToRxConverter
    {
        /// <summary>
        /// Converts the last session in the therapy data. LastOrDefault takes the final entry of
        /// ptd.Sessions.Sessions in enumeration order; its Key is the session time and its Value
        /// carries the mode and prescription. On an empty collection it yields a default entry
        /// whose Value is null, and the check below turns that into a null result. The key time is
        /// shifted with timeZoneOffSet through PrescriptionConverter before it becomes the
        /// interaction time.
        /// </summary>
        public DeviceRxData Convert(int patientID, PatientTherapyDeviceData ptd, DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            var activePrescriptionSession = ptd.Sessions.Sessions.LastOrDefault();
            if (activePrescriptionSession.Value == null)
            {
                return null;
            }

            var interactionTime = PrescriptionConverter.ConvertToLocalThenUTCTime(activePrescriptionSession.Key, timeZoneOffSet);

            // The mode and prescription come from the session, while the model number comes from
            // the therapy data as a whole.
            return this.Convert(
                patientID,
                interactionTime,
                activePrescriptionSession.Value.TherapyMode,
                ptd.ModelNumber,
                activePrescriptionSession.Value.Prescription);
        }

        /// <summary>
        /// Same conversion for a single session summary. The argument is cast to SessionInfoV6 for
        /// every field, so a SessionInfo of any other runtime type makes the first cast throw
        /// InvalidCastException before anything is built. The session's EndTime, after the offset
        /// is applied, becomes the interaction time.
        /// </summary>
        public DeviceRxData Convert(int patientID, SessionInfo sessionInfo, DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            var interactionTime =
                PrescriptionConverter.ConvertToLocalThenUTCTime(((Zentevik.Obtedex.TherapyDataContainers.PSTD.V6.SessionInfoV6)sessionInfo).EndTime,timeZoneOffSet);

            return this.Convert(
                patientID,
                interactionTime,
                ((Zentevik.Obtedex.TherapyDataContainers.PSTD.V6.SessionInfoV6)sessionInfo).TherapyMode,
                ((Zentevik.Obtedex.TherapyDataContainers.PSTD.V6.SessionInfoV6)sessionInfo).DeviceModelNumber,
                ((Zentevik.Obtedex.TherapyDataContainers.PSTD.V6.SessionInfoV6)sessionInfo).Prescription);
        }

        /// <summary>
        /// Shared builder behind both public overloads. It returns null before touching the data
        /// layer when the prescription dictionary is empty, and again when the model number maps to
        /// no device code, so callers must treat null as nothing to store. Otherwise it maps the
        /// therapy mode to a unit mode and fetches the mode and mode-attribute display texts for
        /// that unit mode's integer ID. Those texts and the device code then select the UI
        /// definition that drives every remaining setting.
        /// </summary>
        private DeviceRxData Convert(int patientID,
            DateTime interactionTime,
            TherapyModes therapyMode,
            string modelNumber,
            Dictionary<string, string> udfPrescription)
        {
            // An empty dictionary means the session carried no prescription, and returning here
            // avoids a record holding only Mode and ModeAttribute.
            if (udfPrescription.Count == 0)
            {
                return null;
            }

            // The data access object is resolved by its registration name on every call rather
            // than kept on the instance.
            var deviceSupportDataAccess = (IDeviceSupportDataAccess)DIContext.GetObject("DeviceSupportDataAccess");
            var deviceCode = deviceSupportDataAccess.GetDeviceCodeFromUnitModelNumber(modelNumber);

            // An unknown model number yields no device code, and without one no device definition
            // can be looked up, so the conversion stops with null.
            if (string.IsNullOrEmpty(deviceCode))
            {
                return null;
            }

            // MapTherapyModes turns the device's TherapyModes value into the unit mode whose
            // integer value is the database ID passed to GetModeAndModeAttributeFromDBID below.
            var unitMode = TherapyModeUtilities.MapTherapyModes(therapyMode);

            string modeDisplayText;
            string modeAttributeDisplayText;
            // Both out strings from the data layer are used twice: as the Mode and ModeAttribute
            // settings, and as keys for the device definition lookup.
            deviceSupportDataAccess.GetModeAndModeAttributeFromDBID((int)unitMode, out modeDisplayText, out modeAttributeDisplayText);

            var newRxData = new DeviceRxData();

            // AddSettingsGroup must run before DeviceRxSettings[0] is indexed, because every
            // setting added here and in TransformUDFRxtoDeviceRx goes into that first group.
            newRxData.AddSettingsGroup();
            newRxData.PatientID = patientID;

            var modeRxSetting = new DeviceRxSetting("Mode", typeof(string), modeDisplayText);
            var modeAttributeRxSetting = new DeviceRxSetting("ModeAttribute", typeof(string), modeAttributeDisplayText);

            // Mode and ModeAttribute are stored first, under the IDs set by their constructors,
            // ahead of the settings taken from the definition.
            newRxData.DeviceRxSettings[0].Add(modeRxSetting.ID, modeRxSetting);
            newRxData.DeviceRxSettings[0].Add(modeAttributeRxSetting.ID,modeAttributeRxSetting);

            newRxData.Device = deviceCode;
            newRxData.InteractionTime = interactionTime; 
            // The circuit type is fixed to "NA", and the same "NA" is passed as the circuit
            // argument to GetDeviceDefinition, so the record and the definition it is built from
            // agree.
            newRxData.CircuitType = "NA";

            // Transform prescription only for Vent 
            var uiDefintion = DeviceDefinitionUtilities.GetDeviceDefinition(typeof(DeviceDefinitionBO),deviceCode, "NA" ,modeDisplayText,modeAttributeDisplayText);
            // The transform fills the rest of group 0 and sets the prescription type and state,
            // and the record is returned only after it finishes.
            this.TransformUDFRxtoDeviceRx(udfPrescription, uiDefintion, newRxData);

            return newRxData;
        }

        /// <summary>
        /// Fills settings group 0 with one DeviceRxSetting per display setting in the definition,
        /// in the order the groups and their settings enumerate. Each setting starts with the
        /// display setting's ID and ValueType and a null CurrentValue. The switch then picks a
        /// prescription key for known IDs and converts its text, otherwise copying the definition's
        /// CurrentValue as a default. Some branches leave CurrentValue null when the key is missing
        /// or the text is not recognised. Conversion calls throw on malformed numbers or booleans,
        /// and the exception aborts the whole conversion.
        /// </summary>
        private void TransformUDFRxtoDeviceRx(Dictionary<string, string> udfPrescription,
            DeviceUIPrescriptionDefinition uiDefintion,
            DeviceRxData newRxData)
        {
            // The outer loop walks the definition's groups, but every setting is flattened into
            // the record's single group 0.
            foreach (var deviceDisplaySettingGroup in uiDefintion.DisplaySettingsGroups.Values)
            {
                foreach (var displaySetting in deviceDisplaySettingGroup.DisplaySettings)
                {
                    var deviceRxSetting = new DeviceRxSetting();
                    deviceRxSetting.ID = displaySetting.Id;
                    deviceRxSetting.ValueType = displaySetting.ValueType;
                    // Null is the starting state and survives wherever a branch sets nothing;
                    // branches that want the definition's value assign it explicitly.
                    deviceRxSetting.CurrentValue = null;

                    // The switch on the display ID is an exact, case-sensitive string match, and
                    // the prescription key it reads often differs from the ID, for example
                    // PressureSupport reads PS.
                    switch (displaySetting.Id)
                    {
                        case "CPAP":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("CPAP", out value))
                                {
                                    // Pressures are parsed with the invariant culture, so "12.5"
                                    // becomes 12.5m; text that is not a number makes ToDecimal
                                    // throw FormatException, and a null value gives 0.
                                    deviceRxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    // A missing key keeps the definition's own CurrentValue; the
                                    // pressure branches below follow the same pattern, each with
                                    // its own key.
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "IPAP":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("IPAP", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "EPAP":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("EPAP", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "MaxIPAP":
                            {
                                string value;
                                // The display ID and the prescription key use opposite word order
                                // here: MaxIPAP reads IPAPMax, and MinIPAP below reads IPAPMin.
                                if (udfPrescription.TryGetValue("IPAPMax", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "MinIPAP":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("IPAPMin", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "MaxPressure":
                            {
                                string value;
                                // MaxPressure reads MaximumPressure, and as in the other numeric
                                // branches, any value present must parse or the call throws.
                                if (udfPrescription.TryGetValue("MaximumPressure", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "MinEPAP":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("EPAPMin", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "MaxEPAP":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("EPAPMax", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "MinPressureSupport":
                            {
                                string value;
                                // Pressure-support limits read the short keys PSMin and PSMax, and
                                // plain pressure support reads PS.
                                if (udfPrescription.TryGetValue("PSMin", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "MaxPressureSupport":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("PSMax", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }

                        case "PressureSupport":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("PS", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }

                        // Breath rate encodes two special backup settings as sentinel numbers: Off
                        // in any case becomes 0 and Auto becomes -1. Any other BackupBreathSetting
                        // text means a fixed rate, read as an integer from TimedBreathRateSetting,
                        // so "12" there gives 12.
                        case "BreathRate":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("BackupBreathSetting", out value))
                                {
                                    if (string.Equals(value, "Off", StringComparison.OrdinalIgnoreCase))
                                    {
                                        deviceRxSetting.CurrentValue = 0;
                                        // This break leaves the switch case at once, so the rate
                                        // key is not read when backup is Off or Auto.
                                        break;
                                    }
                                    if (string.Equals(value, "Auto", StringComparison.OrdinalIgnoreCase))
                                    {
                                        deviceRxSetting.CurrentValue = -1;
                                        break;
                                    }
                                    // The out variable is overwritten here, so value now holds the
                                    // timed rate text instead of the backup setting.
                                    if (udfPrescription.TryGetValue("TimedBreathRateSetting", out value))
                                    {
                                        deviceRxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                                    }
                                }
                                // Unlike most branches there is no fallback: without
                                // BackupBreathSetting, or with a fixed backup but no
                                // TimedBreathRateSetting, CurrentValue stays null.
                                break;
                            }

                        case "TimedInspiration":
                            {
                                string value;
                                // Inspiration time is a decimal read with the invariant culture,
                                // so "1.2" gives 1.2m, with the definition's value as fallback.
                                if (udfPrescription.TryGetValue("InspiratoryTimeSetting", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "BiFlexSetting":
                            {
                                string value;
                                // BiFlexSetting and RiseTimeSetting both read the same Comfort
                                // Setting key, so when both appear in a definition they get the
                                // same integer.
                                if (udfPrescription.TryGetValue("Comfort Setting", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "RiseTimeSetting":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("Comfort Setting", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "BiFlexLock":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("Comfort Feature Locked", out value))
                                {
                                    // The lock flag text goes through ToBoolean, which accepts
                                    // "True" or "False" in any case and throws on anything else,
                                    // and ToInt32 then turns the bool into 1 or 0.
                                    deviceRxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "RiseTimeLock":
                            {
                                string value;
                                // RiseTimeLock shares the Comfort Feature Locked key with
                                // BiFlexLock, so the two locks match whenever the key is present.
                                if (udfPrescription.TryGetValue("Comfort Feature Locked", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value, CultureInfo.InvariantCulture),CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        // Ramp Time doubles as the enable flag: Disabled in any case gives 0, and
                        // any other text, such as a number, gives 1. A missing key leaves
                        // CurrentValue null.
                        case "RampEnabled":
                            {
                                string value;
                                if(udfPrescription.TryGetValue("Ramp Time", out value))
                                {
                                    if(string.Equals(value,"Disabled",StringComparison.OrdinalIgnoreCase))
                                    {
                                        deviceRxSetting.CurrentValue = 0;
                                        break;
                                    }

                                    deviceRxSetting.CurrentValue = 1;
                                }
                             
                                break;
                            }
                        // With a Disabled ramp the definition's default time is kept, since
                        // Disabled is not a number; a missing key leaves CurrentValue null.
                        case "RampTime":
                            {
                                string value;
                                if(udfPrescription.TryGetValue("Ramp Time",out value))
                                {
                                    if(string.Equals(value,"Disabled",StringComparison.OrdinalIgnoreCase))
                                    {
                                        deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                        break;
                                    }

                                    // Any other text is read as an integer, so "20" gives 20; this
                                    // call passes no format provider, so it parses with the
                                    // current thread culture.
                                    deviceRxSetting.CurrentValue = System.Convert.ToInt32(value);
                                }
                                break;
                            }
                        // Ramp start pressure is parsed leniently through ParseDecimal and rounded
                        // to one decimal place by formatting with "f1" and parsing again: "4.27"
                        // becomes 4.27m, then "4.3", then 4.3m. Unparseable text falls back to the
                        // definition's value instead of throwing.
                        case "RampStartPressure":
                            {
                                decimal? value = null;
                                string rampSettingValue;
                                if (udfPrescription.TryGetValue("Ramp Start Pressure", out rampSettingValue))
                                {
                                    var rampPressure = this.ParseDecimal(rampSettingValue);
                                    if (rampPressure.HasValue)
                                    {
                                        value =
                                            this.ParseDecimal(
                                                rampPressure.Value.ToString("f1",
                                                    CultureInfo.InvariantCulture));
                                    }
                                 
                                    deviceRxSetting.CurrentValue = value != null ? value.Value : displaySetting.CurrentValue;
                                    // This break exits the switch, so control leaves the block and
                                    // reaches the assignment below only when the key is missing.
                                    break;
                                }
                            }

                            // Reached only when Ramp Start Pressure is absent from the
                            // prescription.
                            deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                            break;
                        case "MaskResistance":
                            {
                                string value;
                                // Mask resistance is stored as an integer; the paired lock below
                                // uses the same boolean-to-1-or-0 conversion as the comfort locks.
                                if (udfPrescription.TryGetValue("Mask Resistance Setting", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "MaskResistanceLock":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("Lock Mask Resistance Setting", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        // Tube type text is matched exactly: "15mm" and "15mm HT" both map to 15,
                        // and "22mm" maps to 22. Any other text, including a different letter
                        // case, leaves CurrentValue null, while a missing key takes the
                        // definition's value.
                        case "TubingType":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("Tube Type Setting", out value))
                                {
                                    switch(value)
                                    {
                                       case "15mm":
                                       deviceRxSetting.CurrentValue = 15;
                                       break;
                                    
                                       case "15mm HT":
                                       deviceRxSetting.CurrentValue = 15;
                                       break;

                                       case "22mm":
                                       deviceRxSetting.CurrentValue = 22;
                                       break;
                                    }
                                   
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        case "TubingTypeLock":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("Lock Tubing Type", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        // Disconnect alarm text maps to 0 for "OFF", 15 for "15 sec" and 60 for
                        // "60 sec", matched exactly; other text or a missing key leaves
                        // CurrentValue null, with no fallback to the definition.
                        case "DisconnectAlarm":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("PatientDisconnectAlarmSetting", out value))
                                {
                                    switch(value)
                                    {
                                        case "OFF":
                                        deviceRxSetting.CurrentValue = 0;
                                        break;

                                        case "15 sec":
                                        deviceRxSetting.CurrentValue = 15;
                                        break;

                                        case "60 sec":
                                        deviceRxSetting.CurrentValue = 60;
                                        break;
                                    }
                                 
                                }
                                break;
                            }
                        case "ApneaAlarm":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("ApneaAlarmSetting", out value))
                                {
                                    // The alarm text is turned into an integer: "OFF" in any case
                                    // becomes "0", otherwise the " sec" suffix is stripped, so "20
                                    // sec" gives 20. Text that is still not an integer after
                                    // stripping makes ToInt32 throw, and a missing key leaves the
                                    // value null.
                                    deviceRxSetting.CurrentValue = System.Convert.ToInt32(string.Equals(value,"OFF",StringComparison.OrdinalIgnoreCase) ? "0" : value.Replace(" sec",""), CultureInfo.InvariantCulture);
                                }
                                break;
                            }
                        case "LowMinuteVentilationAlarm":
                            {
                                string value;
                                if (
                                    udfPrescription.TryGetValue("LowMinuteVentilationAlarmSetting",
                                        out value))
                                {
                                    // Same OFF and " sec" handling as the apnea alarm, so "OFF"
                                    // gives 0 and "10 sec" gives 10; a missing key leaves the
                                    // value null.
                                    deviceRxSetting.CurrentValue =
                                        System.Convert.ToInt32(
                                            string.Equals(value, "OFF", StringComparison.OrdinalIgnoreCase) ? "0" : value.Replace(" sec", ""),
                                            CultureInfo.InvariantCulture);
                                }
                                break;
                            }
                        // Only on or off is kept: "OFF" in any case gives 0, and any other present
                        // value gives 1 whatever number it holds.
                        case "LowTidalVolumeAlarm":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("LowTidalVolumeAlarmSetting", out value))
                                {
                                    if(string.Equals(value,"OFF",StringComparison.OrdinalIgnoreCase))
                                    {
                                        deviceRxSetting.CurrentValue = 0;
                                        break;
                                    }

                                    deviceRxSetting.CurrentValue = 1;
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        // Target tidal volume must be an integer string; a missing key leaves
                        // CurrentValue null rather than taking the definition's value.
                        case "TidalVolume":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("TargetTidalVolume", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                                }
                                break;
                            }

                        case "ViewOptionalScreen":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("Allow User View Optional Screens", out value))
                                {
                                    // The view-option flag is converted like the lock flags, so
                                    // "true" gives 1 and "false" gives 0.
                                    deviceRxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(value,CultureInfo.InvariantCulture),CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        // Automated airway management is 0 only for the word Disable in any case;
                        // every other present value gives 1, and a missing key takes the
                        // definition's value.
                        case "AAM":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("AutomatedAirwayManagement", out value))
                                {
                                    if(string.Equals(value,"Disable",StringComparison.OrdinalIgnoreCase))
                                    {
                                        deviceRxSetting.CurrentValue = 0;
                                        break;
                                    }

                                    deviceRxSetting.CurrentValue = 1;
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        // The humidifier value depends on the humidification status: Classic and
                        // SystemOne read HumidifierSetting, HeatedTube reads HumidityLevelSetting,
                        // and any other status keeps the definition's value. For example, status
                        // "Classic" with HumidifierSetting "3" gives 3.
                        case "Humidifier":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("Humidification Status", out value))
                                {
                                    // A null status stops here with CurrentValue still null;
                                    // without this check the switch would send null to its default
                                    // branch and copy the definition's value.
                                    if (value == null)
                                    {
                                        break;
                                    }

                                    switch(value)
                                    {
                                        case "Classic":
                                        case "SystemOne":
                                        {
                                            int humidifierSeting;
                                            // TryParse is used instead of Convert, so a missing or
                                            // non-integer level leaves CurrentValue null without
                                            // throwing; value is reused as the out variable for
                                            // the level text.
                                            if(udfPrescription.TryGetValue("HumidifierSetting",out value) && int.TryParse(value,NumberStyles.Integer,CultureInfo.InvariantCulture,out humidifierSeting))
                                            {
                                                deviceRxSetting.CurrentValue = humidifierSeting;
                                            }
                                            break;
                                        }
                                        case "HeatedTube":
                                        {
                                            int humidityLevelSetting;
                                            if(udfPrescription.TryGetValue("HumidityLevelSetting",out value) && int.TryParse(value, NumberStyles.Integer,CultureInfo.InvariantCulture, out humidityLevelSetting))
                                            {
                                                deviceRxSetting.CurrentValue = humidityLevelSetting;
                                            }
                                            break;
                                        }
                                        default:
                                        deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                        break;
                                    }
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        // Heated tube temperature is an integer from HeatedTubeSetting, with the
                        // definition's value as fallback.
                        case "TubeTemp":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("HeatedTubeSetting", out value))
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                }
                                break;
                            }
                        // Reads the same Humidification Status as the Humidifier case but encodes
                        // it as a mode: SystemOne gives 0 and Classic gives 1. Any other status
                        // keeps the definition's value, and a missing status key leaves it null.
                        case "HeatedTubeDisconnectHumidificationMode":
                            {
                                string value;
                                if (udfPrescription.TryGetValue("Humidification Status", out value))
                                {
                                    switch(value)
                                    {
                                        case "SystemOne":
                                        deviceRxSetting.CurrentValue = 0;
                                        break;

                                        case "Classic":
                                        deviceRxSetting.CurrentValue = 1;
                                        break;

                                        default:
                                        deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                                        break;
                                    }
                                }
                                break;
                            }
                        // Display settings with no matching case copy the definition's
                        // CurrentValue unchanged, so any other ID in a definition still appears in
                        // the record.
                        default:
                            deviceRxSetting.CurrentValue = displaySetting.CurrentValue;
                            break;
                    }
                    // Each setting goes into group 0 keyed by its display ID, after the Mode and
                    // ModeAttribute entries added by the caller.
                    newRxData.DeviceRxSettings[0].Add(deviceRxSetting.ID, deviceRxSetting);
                }
            }

            // Type and state are set once, after every setting is filled; if a conversion above
            // throws, the exception propagates and the record is not returned to the caller.
            newRxData.PrescriptionType = PrescriptionTypes.AddOn;
            newRxData.RxState = PrescriptionState.UDFRxEntered;
        }

        /// <summary>
        /// Parses with the invariant culture and NumberStyles.Number, which allows surrounding
        /// whitespace, a leading or trailing sign, a decimal point and thousands separators but no
        /// exponent, so " 1,000.5 " gives 1000.5. It returns null instead of throwing when the text
        /// does not parse, including null input.
        /// </summary>
        private decimal? ParseDecimal(string decimalString)
        {
            decimal parsedValue;
            if (decimal.TryParse(decimalString, NumberStyles.Number, CultureInfo.InvariantCulture, out parsedValue))
            {
                return parsedValue;
            }

            return null;
        }
    }
}
