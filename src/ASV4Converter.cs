/*
 * Builds a confirmed ASV prescription record (DeviceRxData) from the string-keyed settings
 * dictionary that a therapy device reports for a session. The two public Convert overloads differ
 * only in where they find the session: one takes the latest entry of a device's session list, the
 * other takes a single V6 session. Both pass the interaction time, therapy mode, model, serial,
 * settings dictionary and data source to the private Convert. That method looks up the device code
 * and mode strings, creates the new record with its header fields, and loads the device's display
 * definition. TransformUDFRxtoDeviceRx then writes one setting for each displayed parameter. For
 * that step, the patient's previous prescription serves as the fallback source of values, and the
 * definition's own values serve as the last default.
 */
using System;
using System.Globalization;
using System.Linq;
using Encore.DI;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.DAL.Interface.Prescription;
using Encore.Utilities;
using System.Collections.Generic;
using Encore.BL.DeviceDefinition.Parser;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V6;

namespace Encore.BL.PrescriptionConversion
{
    /// <summary>
    /// ASV4Converter
    /// </summary>
    internal class ASV4Converter : IUDFToRxConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="patientID">patientID</param>
        /// <param name="ptd">Device Data</param>
        /// <param name="patientsPreviousRx">patientsPreviousRx</param>
        /// <param name="timeZoneOffSet">timeZoneOffSet</param>
        /// <returns>Rx Data</returns>
        public DeviceRxData Convert(int patientID, PatientTherapyDeviceData ptd, DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            // LastOrDefault takes the latest session, assuming the sessions are kept in date
            // order; with no sessions there is no prescription. Only the date part of its key is
            // converted to UTC, so the interaction time is the start of that day in UTC.
            KeyValuePair<DateTime, TherapySession> sessionDateTherapySession = ptd.Sessions.Sessions.LastOrDefault();
            // LastOrDefault on an empty collection returns a default pair whose Value is null.
            // This check therefore covers both an empty session list and a latest entry that holds
            // a null session.
            if (sessionDateTherapySession.Value == null)
            {
                return null;
            }
            DateTime dt = Utility.ToUTCTime(sessionDateTherapySession.Key.Date, timeZoneOffSet);
            // Therapy mode and the settings dictionary come from the chosen session. Model number,
            // serial number and data source come from the device data as a whole.
            return this.Convert(patientID, patientsPreviousRx, dt, sessionDateTherapySession.Value.TherapyMode, ptd.ModelNumber, ptd.SerialNumber, sessionDateTherapySession.Value.Prescription, ptd.DataSource);
        }

        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="patientID">patientID</param>
        /// <param name="sessionInfo">sessionInfo</param>
        /// <param name="patientsPreviousRx">patientsPreviousRx</param>
        /// <param name="timeZoneOffSet">timeZoneOffSet</param>
        /// <returns>Rx Data</returns>
        public DeviceRxData Convert(int patientID, SessionInfo sessionInfo, DeviceRxData patientsPreviousRx, double timeZoneOffSet)
        {
            // The cast expects a SessionInfoV6. Any other SessionInfo subtype throws
            // InvalidCastException here, before any lookup or conversion work is done.
            var session = (SessionInfoV6)sessionInfo;
            // Unlike the device-data overload, the full EndTime, including its time of day, is
            // converted. The device-data overload converts only the date part of the session key.
            DateTime interactionTimeUTC = Utility.ToUTCTime(session.EndTime, timeZoneOffSet);
            // Every value passed on comes from the session object itself, including the device
            // model and serial number.
            return this.Convert(patientID, patientsPreviousRx, interactionTimeUTC, session.TherapyMode, session.DeviceModelNumber, session.DeviceSerialNumber, session.Prescription, session.DataSource);
        }

        /// <summary>
        /// UDFRxConverter Convert
        /// </summary>
        /// <param name="patientID">PatientID</param>
        /// <param name="patientsPreviousRx">patientsPreviousRx</param>
        /// <param name="interactionTime">interactionTime</param>
        /// <param name="therapyMode">therapyMode</param>
        /// <param name="modelNumber">modelNumber</param>
        /// <param name="udfPrescription">udfPrescription</param>
        /// <param name="dataSource">dataSource</param>
        /// <returns>Rx Data</returns>
        private DeviceRxData Convert(int patientID, DeviceRxData patientsPreviousRx, DateTime interactionTime, TherapyModes therapyMode, string modelNumber, string serialNumber, Dictionary<string, string> udfPrescription, DeviceDataSource dataSource)
        {
            // The previous prescription is normalised first so that the transform can read
            // DeviceRxSettings[0] without null or empty checks. A null argument becomes a fresh
            // local record, so every fallback to a previous value finds nothing and uses the
            // definition default instead.
            if (patientsPreviousRx == null)
            {
                patientsPreviousRx = new DeviceRxData();
                patientsPreviousRx.CreatePrescription();
            }
            else
            {
                // An existing record with no settings sets is given one through
                // CreatePrescription, because the transform indexes position 0. This runs before
                // the empty-dictionary check below, so the caller's object can be changed even
                // when null is returned.
                if (patientsPreviousRx.DeviceRxSettings.Count == 0)
                {
                    patientsPreviousRx.CreatePrescription();
                }
            }

            // An empty settings dictionary produces no prescription at all, even when a previous
            // prescription exists.
            if (udfPrescription.Count == 0)
            {
                return null;
            }

            // The data-access object is resolved by name from DIContext. It is used twice: first
            // to turn the model number into a device code, then to turn the mode ID into mode
            // strings.
            IDeviceSupportDataAccess objDeviceSupportDataAccess = (IDeviceSupportDataAccess)DIContext.GetObject("DeviceSupportDataAccess");
            string deviceCode = objDeviceSupportDataAccess.GetDeviceCodeFromUnitModelNumber(modelNumber);

            // A model number that maps to no device code, giving null or an empty string, ends the
            // conversion with null. No definition lookup is attempted.
            if (string.IsNullOrEmpty(deviceCode))
            {
                return null;
            }

            // The device's therapy mode is mapped to the UnitModes value used by the prescription
            // tables. That numeric ID is what the database lookup below takes.
            UnitModes modeID = TherapyModeUtilities.MapTherapyModes(therapyMode);
            // Both the discrete-curve timed variant and an unmapped mode fall back to plain Asv.
            // The record therefore always carries a mode that has database strings, even when the
            // device reported something unrecognised.
            if (modeID == UnitModes.TimedAsvDiscreteCurve || modeID == UnitModes.Unknown)
            {
                modeID = UnitModes.Asv; //Timed ASV is treated as ASV
            }

            // Mode and modeAttribute serve two purposes. They become the Mode and ModeAttribute
            // settings, and they also act as keys for the display-definition lookup, so both uses
            // see the same pair.
            string mode, modeAttribute;
            objDeviceSupportDataAccess.GetModeAndModeAttributeFromDBID((int)modeID, out mode, out modeAttribute);

            // The result is a new record. The previous prescription is only read from and never
            // returned or modified here.
            DeviceRxData udfRxData = new DeviceRxData();
            udfRxData.CreatePrescription();
            udfRxData.PatientID = patientID;

            // Both mode settings are typed as string, unlike the numeric values the transform
            // writes for the displayed parameters.
            DeviceRxSetting modeSetting = new DeviceRxSetting("Mode", typeof(string), mode);
            DeviceRxSetting modeAttributeSetting = new DeviceRxSetting("ModeAttribute", typeof(string), modeAttribute);

            // The two mode settings are added to set 0 before the transform runs, so they come
            // ahead of all display-derived settings in that set.
            udfRxData.DeviceRxSettings[0].Add(modeSetting.ID, modeSetting);
            udfRxData.DeviceRxSettings[0].Add(modeAttributeSetting.ID, modeAttributeSetting);

            udfRxData.Device = deviceCode;
            udfRxData.InteractionTime = interactionTime;

            // The circuit type "NA" is the same string passed to the definition lookup below, so
            // the record and its definition agree on circuit.
            udfRxData.CircuitType = "NA";
            // Every converted record is marked as an active, confirmed prescription, whatever the
            // state of the previous one.
            udfRxData.PrescriptionType = PrescriptionTypes.PrescriptionOn;
            udfRxData.RxState = PrescriptionState.Confirmed;
            // The serial number comes from the device data or the session, depending on which
            // public overload started the call.
            udfRxData.Equipment.SerialNumber = serialNumber;

            // The definition is chosen by device code, circuit, mode and mode attribute. Its
            // DisplaySettingsGroups decide which setting IDs get written into the new record.
            DeviceUIPrescriptionDefinition deviceDisplayDefinition = DeviceDefinitionUtilities.GetDeviceDefinition(typeof(DeviceDefinitionBO), deviceCode, "NA", mode, modeAttribute);

            // The transform fills newRxData in place. Nothing from the dictionary reaches the
            // record except through this call.
            this.TransformUDFRxtoDeviceRx(udfPrescription, deviceDisplayDefinition, patientsPreviousRx, dataSource, udfRxData);

            return udfRxData;
        }

        /// <summary>
        /// Transform UDF Rx to Device Rx
        /// </summary>
        /// <param name="udfPrescription">udfPrescription</param>
        /// <param name="uiDefintion">uiDefintion</param>
        /// <param name="patientsPreviousRx">patientsPreviousRx</param>
        /// <param name="newRxData">newRxData</param>
        private void TransformUDFRxtoDeviceRx(Dictionary<string, string> udfPrescription, DeviceUIPrescriptionDefinition uiDefintion, DeviceRxData patientsPreviousRx, DeviceDataSource dataSource,  DeviceRxData newRxData)
        {
            /*Cross referencing device displayed parameters with UDF values*/
            foreach (DeviceDisplaySettingGroup displaySettingGroup in uiDefintion.DisplaySettingsGroups.Values)
            {
                // One DeviceRxSetting is produced for every displayed setting in every group.
                // Settings are produced in group order and then setting order, so the definition
                // alone controls which IDs appear.
                foreach (DeviceDisplaySetting ddSetting in displaySettingGroup.DisplaySettings)
                {
                    DeviceRxSetting rxSetting = new DeviceRxSetting();
                    rxSetting.ID = ddSetting.Id;
                    rxSetting.ValueType = ddSetting.ValueType;
                    // Each setting starts from the definition's value. Any case below that finds
                    // no usable input therefore leaves the device default in place. For example,
                    // MaxPressure with no "MaxPressureSetting" key keeps the definition's
                    // pressure.
                    rxSetting.CurrentValue = ddSetting.CurrentValue;

                    string udfValue;

                    // Each case maps a setting ID to one or more dictionary keys, and those keys
                    // must match exactly, spaces included. When the key is missing, some cases
                    // keep the definition default: the pressures, alarms and several locks. Other
                    // cases first copy the previous prescription's value and only then fall back
                    // to the default.
                    switch (ddSetting.Id)
                    {
                        // The pressure cases parse decimals with the invariant culture, so "12.5"
                        // becomes 12.5 whatever the server's locale. Convert.ToDecimal throws
                        // FormatException on non-numeric text, which aborts the whole conversion.
                        case "MaxPressure":
                            if (udfPrescription.TryGetValue("MaxPressureSetting", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            }

                            break;
                        case "MinEPAP":
                            if (udfPrescription.TryGetValue("MinEPAPPressureSetting", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            }

                            break;
                        case "MaxEPAP":
                            if (udfPrescription.TryGetValue("MaxEPAPPressureSetting", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            }

                            break;
                        case "MinPressureSupport":
                            if (udfPrescription.TryGetValue("MinPressureSupportSetting", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            }

                            break;
                        case "MaxPressureSupport":
                            if (udfPrescription.TryGetValue("MaxPressureSupportSetting", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            }

                            break;
                        // Backup breath is read in several steps. "Auto" gives TriState.On as an
                        // int, and "Off" gives TriState.Off. "Fixed" reads the timed rate instead,
                        // so "12" gives 12; if the timed rate is absent, the default is kept. Any
                        // other value is parsed as the rate itself, for example "14" gives 14. A
                        // missing key falls back to the previous value, then the default.
                        case "BreathRate":
                            if (udfPrescription.TryGetValue("BackupBreathSetting", out udfValue))
                            {
                                // These three comparisons ignore case, so "AUTO" and "auto" both
                                // match the Auto branch.
                                if (string.Equals(udfValue, "Auto", StringComparison.OrdinalIgnoreCase))
                                {
                                    rxSetting.CurrentValue = (int)TriState.On; //Auto on
                                }
                                else if (string.Equals(udfValue, "Off", StringComparison.OrdinalIgnoreCase))
                                {
                                    rxSetting.CurrentValue = (int)TriState.Off;
                                }
                                else if (string.Equals(udfValue, "Fixed", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (udfPrescription.TryGetValue("TimedBreathRateSetting", out udfValue))
                                    {
                                        rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                                    }
                                }
                                else
                                {
                                    // A value that is none of the three keywords and is not an
                                    // integer makes Convert.ToInt32 throw FormatException.
                                    rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                                }
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("BreathRate"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["BreathRate"].CurrentValue;
                                }
                                else
                                {
                                    rxSetting.CurrentValue = ddSetting.CurrentValue;
                                }
                            }

                            break;
                        // The inspiratory time is kept as a decimal, for example "1.2" gives 1.2.
                        // A missing key uses the previous value, then the default.
                        case "TimedInspiration":
                            if (udfPrescription.TryGetValue("InspiratoryTimeSetting", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToDecimal(udfValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("TimedInspiration"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["TimedInspiration"].CurrentValue;
                                }
                                else
                                {
                                    rxSetting.CurrentValue = ddSetting.CurrentValue;
                                }
                            }

                            break;
                        // The Auto On labels match case-sensitively and exactly. A value such as
                        // "enable", or any unlisted label, leaves the definition default.
                        case "AutoOn":
                            if (udfPrescription.TryGetValue("Auto On", out udfValue))
                            {
                                // The TriState values are stored as ints, so this setting carries
                                // the same numeric form as the other on/off settings.
                                switch (udfValue)
                                {
                                    case "Disable":
                                        rxSetting.CurrentValue = (int)TriState.Off;
                                        break;

                                    case "Enable":
                                        rxSetting.CurrentValue = (int)TriState.On;
                                        break;

                                    case "No Change":
                                        rxSetting.CurrentValue = (int)TriState.NoChange;
                                        break;
                                }
                            }

                            break;
                        // Convert.ToBoolean accepts "True" or "False" in any letter case; true
                        // gives 1 and false gives 0. Any other text throws FormatException.
                        case "ByPassSystemOne":
                            if (udfPrescription.TryGetValue("Bypass System One Humidification", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToBoolean(udfValue, CultureInfo.InvariantCulture) ? 1 : 0;
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("ByPassSystemOne"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["ByPassSystemOne"].CurrentValue;
                                }
                                else
                                {
                                    rxSetting.CurrentValue = ddSetting.CurrentValue;
                                }
                            }

                            break;
                        // The flag is turned into 1 or 0 through a bool. A missing key keeps the
                        // definition default, with no lookup in the previous prescription.
                        case "ViewOptionalScreen":
                            if (udfPrescription.TryGetValue("Allow User View Optional Screens", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(udfValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            }

                            break;
                        // Ramp type depends on two keys. If "Ramp Time" is "20" and RampType is
                        // "Auto Ramp", the result is 1; with "Fixed Ramp" it is 0. If "Ramp Time"
                        // is "Disabled" or "0", the result is TriState.NoChange. If either key is
                        // missing, or the ramp type label is unlisted, the default stays.
                        case "RampType":
                            if (udfPrescription.TryGetValue("RampType", out udfValue))
                            {
                                string rampTimeValue = "0";
                                if (udfPrescription.TryGetValue("Ramp Time", out rampTimeValue))
                                {
                                    if (string.Equals(rampTimeValue, "Disabled", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // "Disabled" is rewritten to "0" so that the integer parse
                                        // below succeeds and routes the case to NoChange.
                                        rampTimeValue = "0";
                                    }

                                    if (System.Convert.ToInt32(rampTimeValue) > 0)
                                    {
                                        switch (udfValue)
                                        {
                                            case "Auto Ramp":
                                                rxSetting.CurrentValue = 1;
                                                break;

                                            case "Fixed Ramp":
                                                rxSetting.CurrentValue = 0; /* Fixed Ramp */
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // A ramp time of zero or less means there is no ramp to
                                        // describe, so NoChange is written whatever RampType says.
                                        rxSetting.CurrentValue = (int)TriState.NoChange;
                                    }
                                }
                            }

                            break;
                        // Only the exact text "Disabled", in any letter case, gives 0. Any other
                        // Ramp Time string, including "0", gives 1. A missing key keeps the
                        // default.
                        case "RampEnabled":
                            if (udfPrescription.TryGetValue("Ramp Time", out udfValue))
                            {
                                if (string.Equals(udfValue, "Disabled", StringComparison.OrdinalIgnoreCase))
                                {
                                    rxSetting.CurrentValue = 0;
                                }
                                else
                                {
                                    rxSetting.CurrentValue = 1;
                                }
                            }

                            break;
                        // A numeric Ramp Time is written as an integer. When Ramp Time is
                        // "Disabled", the previous prescription's time is kept rather than set to
                        // 0, so the stored duration survives while the ramp is off.
                        case "RampTime":
                            if (udfPrescription.TryGetValue("Ramp Time", out udfValue))
                            {
                                if (string.Equals(udfValue, "Disabled", StringComparison.OrdinalIgnoreCase) == false)
                                {
                                    rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(ddSetting.Id))
                                    {
                                        rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][ddSetting.Id].CurrentValue;
                                    }
                                    else
                                    {
                                        rxSetting.CurrentValue = ddSetting.CurrentValue;
                                    }
                                }
                            }

                            break;
                        // A start pressure from the dictionary is written only when neither Ramp
                        // Time nor Ramp Start Pressure is "Disabled". If either one is "Disabled",
                        // the previous value or the default is used. If Ramp Time is missing, or
                        // Ramp Start Pressure is missing while ramp is on, the definition default
                        // stays.
                        case "RampStartPressure":
                            if (udfPrescription.TryGetValue("Ramp Time", out udfValue))
                            {
                                if (string.Equals(udfValue, "Disabled", StringComparison.OrdinalIgnoreCase) == false)
                                {
                                    if (udfPrescription.TryGetValue("Ramp Start Pressure", out udfValue))
                                    {
                                        if (string.Equals(udfValue, "Disabled", StringComparison.OrdinalIgnoreCase) == false)
                                        {
                                            decimal? rampStartPressure = null;
                                            // ParseDecimal returns null instead of throwing, so an
                                            // unparseable start pressure falls back to the
                                            // definition default rather than aborting the
                                            // conversion.
                                            decimal? parsedRampStart = ParseDecimal(udfValue);
                                            if (parsedRampStart.HasValue)
                                            {
                                                decimal parsedValue = parsedRampStart.Value;
                                                // The value is rounded to one decimal place by
                                                // formatting it with "f1" and parsing the result
                                                // back. For example, "4.26" parses to 4.26, formats
                                                // as "4.3", and is stored as 4.3.
                                                rampStartPressure = ParseDecimal(parsedValue.ToString("f1", CultureInfo.InvariantCulture));
                                            }

                                            rxSetting.CurrentValue = rampStartPressure != null ? (decimal)rampStartPressure : ddSetting.CurrentValue;
                                        }
                                        else
                                        {
                                            if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(ddSetting.Id))
                                            {
                                                rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][ddSetting.Id].CurrentValue;
                                            }
                                            else
                                            {
                                                rxSetting.CurrentValue = ddSetting.CurrentValue;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(ddSetting.Id))
                                    {
                                        rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][ddSetting.Id].CurrentValue;
                                    }
                                    else
                                    {
                                        rxSetting.CurrentValue = ddSetting.CurrentValue;
                                    }
                                }
                            }

                            break;
                        // RiseTimeLock and BiFlexLock both read "Comfort Feature Locked". One flag
                        // therefore sets whichever lock the definition shows: "True" gives 1 and
                        // "False" gives 0.
                        case "RiseTimeLock":
                            if (udfPrescription.TryGetValue("Comfort Feature Locked", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(udfValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("RiseTimeLock"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["RiseTimeLock"].CurrentValue;
                                }
                                else
                                {
                                    rxSetting.CurrentValue = ddSetting.CurrentValue;
                                }
                            }

                            break;
                        case "BiFlexLock":
                            if (udfPrescription.TryGetValue("Comfort Feature Locked", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(udfValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("BiFlexLock"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["BiFlexLock"].CurrentValue;
                                }
                                else
                                {
                                    rxSetting.CurrentValue = ddSetting.CurrentValue;
                                }
                            }

                            break;
                        // "No Change", in any letter case, becomes 0. Any other value is parsed as
                        // an integer, so "3" gives 3. Non-numeric text throws FormatException.
                        case "BiFlexSetting":
                            if (udfPrescription.TryGetValue("Comfort Setting", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(string.Equals(udfValue, "No Change", StringComparison.OrdinalIgnoreCase) ? "0" : udfValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("BiFlexSetting"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["BiFlexSetting"].CurrentValue;
                                }
                                else
                                {
                                    rxSetting.CurrentValue = ddSetting.CurrentValue;
                                }
                            }

                            break;
                        case "RiseTimeSetting":
                            // RiseTimeSetting and BiFlexSetting both read "Comfort Setting", so
                            // whichever one the definition shows takes the same number, 0 for "No Change".
                            if (udfPrescription.TryGetValue("Comfort Setting", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(string.Equals(udfValue, "No Change", StringComparison.OrdinalIgnoreCase) ? "0" : udfValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("RiseTimeSetting"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["RiseTimeSetting"].CurrentValue;
                                }
                                else
                                {
                                    rxSetting.CurrentValue = ddSetting.CurrentValue;
                                }
                            }

                            break;
                        // The key read depends on the humidification status. Classic or SystemOne
                        // read "HumidifierSetting", while HeatedTube reads "HumidityLevelSetting".
                        // int.TryParse keeps the default instead of throwing on bad text. An
                        // unlisted status keeps the default. A missing status copies the previous
                        // value, and without one the default from the start of the loop remains.
                        case "Humidifier":
                            if (udfPrescription.TryGetValue("Humidification Status", out udfValue))
                            {
                                int humidifierSetting;
                                switch (udfValue)
                                {
                                    case "Classic":
                                    case "SystemOne":
                                        if (udfPrescription.TryGetValue("HumidifierSetting", out udfValue) && int.TryParse(udfValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out humidifierSetting))
                                        {
                                            rxSetting.CurrentValue = humidifierSetting; /* Humidifier set to valid setting */
                                        }

                                        break;
                                    case "HeatedTube":
                                        if (udfPrescription.TryGetValue("HumidityLevelSetting", out udfValue) && int.TryParse(udfValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out humidifierSetting))
                                        {
                                            rxSetting.CurrentValue = humidifierSetting;
                                        }

                                        break;
                                }
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("Humidifier"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["Humidifier"].CurrentValue;
                                }
                            }

                            break;
                        // SystemOne status turns heated-tube disconnect off, and Classic turns it
                        // on. HeatedTube or any other status leaves the default. A missing key
                        // copies the previous value when present.
                        case "HeatedTubeDisconnectHumidificationMode":
                            if (udfPrescription.TryGetValue("Humidification Status", out udfValue))
                            {
                                switch (udfValue)
                                {
                                    case "SystemOne":
                                        rxSetting.CurrentValue = (int)TriState.Off; /* Heated Tube Disconnect should be turned off */
                                        break;
                                    case "Classic":
                                        rxSetting.CurrentValue = (int)TriState.On; /* Heated Tube Disconnect should be turned on */
                                        break;
                                }
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("HeatedTubeDisconnectHumidificationMode"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["HeatedTubeDisconnectHumidificationMode"].CurrentValue;
                                }
                            }

                            break;
                        // Method names map to fixed numbers: Classic gives 2, SystemOne gives 1
                        // and HeatedTube gives 0. An unlisted method uses the previous value, then
                        // the default. A missing key keeps the definition default without
                        // consulting the previous prescription.
                        case "HumidificationMode":
                            if (udfPrescription.TryGetValue("HumidificationMethod", out udfValue))
                            {
                                switch (udfValue)
                                {
                                    case "Classic":
                                        rxSetting.CurrentValue = 2; /* Classic */
                                        break;
                                    case "SystemOne":
                                        rxSetting.CurrentValue = 1; /* SystemOne */
                                        break;
                                    case "HeatedTube":
                                        rxSetting.CurrentValue = 0; /* Heated Tubing */
                                        break;
                                    default:
                                        if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("HumidificationMode"))
                                        {
                                            rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["HumidificationMode"].CurrentValue;
                                        }
                                        else
                                        {
                                            rxSetting.CurrentValue = ddSetting.CurrentValue;
                                        }

                                        break;
                                }
                            }

                            break;
                        // The dictionary key depends on the data source. ESS1 reports the spaced
                        // form "Humidifier Setting", and other sources report "HumidifierSetting".
                        // The fallback lookup always uses the setting ID.
                        case "HumidifierSetting":
                            string humidifierKey =
                                    dataSource == DeviceDataSource.ESS1 ?
                                        "Humidifier Setting" :
                                        "HumidifierSetting";

                            if (udfPrescription.TryGetValue(humidifierKey, out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(
                                    "HumidifierSetting"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][
                                        "HumidifierSetting"].CurrentValue;
                                }
                                else
                                {
                                    rxSetting.CurrentValue = ddSetting.CurrentValue;
                                }
                            }

                            break;
                        // The heated tube value is parsed as an integer. A missing key uses the
                        // previous value, then the default.
                        case "TubeTemp":
                            if (udfPrescription.TryGetValue("HeatedTubeSetting", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("TubeTemp"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["TubeTemp"].CurrentValue;
                                }
                                else
                                {
                                    rxSetting.CurrentValue = ddSetting.CurrentValue;
                                }
                            }

                            break;
                        case "HumidityLevel":
                            // Only a positive level is taken from the dictionary; "0" falls
                            // through to the previous value or the default. Because the condition
                            // itself parses the value, non-numeric text throws here.
                            if (udfPrescription.TryGetValue("HumidityLevelSetting", out udfValue) && System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture) > 0)
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("HumidityLevel"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["HumidityLevel"].CurrentValue;
                                }
                                else
                                {
                                    rxSetting.CurrentValue = ddSetting.CurrentValue;
                                }
                            }

                            break;
                        // Mask resistance and its lock are written only when present. Otherwise
                        // the definition default stays, with no lookup in the previous
                        // prescription.
                        case "MaskResistance":
                            if (udfPrescription.TryGetValue("Mask Resistance Setting", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            }

                            break;
                        case "MaskResistanceLock":
                            if (udfPrescription.TryGetValue("Lock Mask Resistance Setting", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(udfValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            }

                            break;
                        // HoseSpecification and TubingType both read "Tubing Type" as an integer,
                        // so one dictionary value sets whichever setting the definition shows.
                        case "HoseSpecification":
                            if (udfPrescription.TryGetValue("Tubing Type", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("HoseSpecification"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["HoseSpecification"].CurrentValue;
                                }
                                else
                                {
                                    rxSetting.CurrentValue = ddSetting.CurrentValue;
                                }
                            }

                            break;
                        // The flag becomes 1 or 0. A missing key uses the previous value, then the
                        // default.
                        case "EnableHoseSpecification":
                            if (udfPrescription.TryGetValue("DontForceDefaultTubingType", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(udfValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("EnableHoseSpecification"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["EnableHoseSpecification"].CurrentValue;
                                }
                                else
                                {
                                    rxSetting.CurrentValue = ddSetting.CurrentValue;
                                }
                            }

                            break;
                        // A numeric "Tubing Type" is preferred. Without it, the "Tube Type
                        // Setting" labels are mapped instead: "15mm" and "15mm HT" give 15, and
                        // "22mm" gives 22. An unlisted label, or neither key, keeps the definition
                        // default.
                        case "TubingType":
                            if (udfPrescription.TryGetValue("Tubing Type", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(udfValue, CultureInfo.InvariantCulture);
                            }
                            else if (udfPrescription.TryGetValue("Tube Type Setting", out udfValue))
                            {
                                switch (udfValue)
                                {
                                    case "15mm":
                                        rxSetting.CurrentValue = 15;
                                        break;
                                    case "22mm":
                                        rxSetting.CurrentValue = 22;
                                        break;
                                    case "15mm HT":
                                        rxSetting.CurrentValue = 15;
                                        break;
                                }
                            }

                            break;
                        case "TubingTypeLock":
                            if (udfPrescription.TryGetValue("Lock Tubing Type", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(System.Convert.ToBoolean(udfValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            }

                            break;
                        // Only the three exact labels are mapped, giving 0, 15 or 60. Any other
                        // label leaves the default.
                        case "DisconnectAlarm":
                            if (udfPrescription.TryGetValue("PatientDisconnectAlarmSetting", out udfValue))
                            {
                                switch (udfValue)
                                {
                                    case "OFF":
                                        rxSetting.CurrentValue = 0;
                                        break;
                                    case "15 sec":
                                        rxSetting.CurrentValue = 15;
                                        break;
                                    case "60 sec":
                                        rxSetting.CurrentValue = 60;
                                        break;
                                }
                            }

                            break;
                        // "OFF", in any letter case, gives 0. Otherwise the " sec" suffix is
                        // stripped before parsing, so "20 sec" gives 20. A bare "20" also parses.
                        case "ApneaAlarm":
                            if (udfPrescription.TryGetValue("ApneaAlarmSetting", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(string.Equals(udfValue, "OFF", StringComparison.OrdinalIgnoreCase) ?  "0" : udfValue.Replace(" sec", ""), CultureInfo.InvariantCulture);
                            }

                            break;
                        // The same parsing applies to the low minute ventilation alarm: "OFF"
                        // gives 0, and "30 sec" gives 30.
                        case "LowMinuteVentilationAlarm":
                            if (udfPrescription.TryGetValue("LowMinuteVentilationAlarmSetting", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(string.Equals(udfValue, "OFF", StringComparison.OrdinalIgnoreCase) ?  "0" : udfValue.Replace(" sec", ""), CultureInfo.InvariantCulture);
                            }

                            break;
                        // The result is 1 only when the variant equals "Opti-Start", ignoring
                        // case; any other variant gives 0 through Convert.ToInt32 of a bool.
                        case "OptiStart":
                            if (udfPrescription.TryGetValue("Therapy Mode Variant", out udfValue))
                            {
                                rxSetting.CurrentValue = System.Convert.ToInt32(string.Equals(udfValue, "Opti-Start", StringComparison.OrdinalIgnoreCase));
                            }
                            else
                            {
                                // Fallback to prescription value
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey("OptiStart"))
                                {
                                    rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["OptiStart"].CurrentValue;
                                }
                                else // Fallback to default
                                {
                                    rxSetting.CurrentValue = ddSetting.CurrentValue;
                                }
                            }

                            break;
                        // Every setting ID not named above copies the previous prescription's
                        // value when one exists, and otherwise keeps the definition default.
                        // Settings that the device never reports therefore carry the patient's
                        // existing values forward.
                        default:

                            /*Copy values not in UDF from Previous prescription*/
                            if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey(ddSetting.Id))
                            {
                                rxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][ddSetting.Id].CurrentValue;
                            }
                            else
                            {
                                rxSetting.CurrentValue = ddSetting.CurrentValue;
                            }

                            break;
                    }

                    // Each setting is stored in set 0 under its ID, after the Mode and
                    // ModeAttribute entries added by the caller.
                    newRxData.DeviceRxSettings[0].Add(rxSetting.ID, rxSetting);
                }
            }
        }

        /// <summary>
        /// To check if string is a decimal
        /// </summary>
        /// <param name="decimalString">decimalString</param>
        /// <returns>decimal value</returns>
        private decimal? ParseDecimal(string decimalString)
        {
            decimal result;
            // NumberStyles.Number allows surrounding whitespace, a leading or trailing sign,
            // thousands separators and a decimal point, but no exponent. For example, "1,234.5"
            // gives 1234.5.
            if (decimal.TryParse(decimalString, NumberStyles.Number, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }

            // Null, empty or unparseable input returns null rather than throwing. The ramp start
            // pressure case relies on this to fall back to the definition default.
            return null;
        }
    }
}
