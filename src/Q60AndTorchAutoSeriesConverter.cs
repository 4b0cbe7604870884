/*
 * Builds a new unit prescription (DeviceRxData) from the key/value prescription a therapy device
 * reports, so it can be stored in the device's own settings format. The two public Convert
 * overloads take that data either from the last session of a PatientTherapyDeviceData or from one
 * SessionInfoV6. Each pulls the end time, therapy mode, model number, serial number and
 * prescription dictionary, then calls the private Convert. That method resolves the device code
 * and the Mode/ModeAttribute pair, loads the matching UI definition, and hands off to
 * TransformUDFRxtoDeviceRx. TransformUDFRxtoDeviceRx fills one setting per display setting, using
 * the reported value, else the patient's previous prescription, else the definition default.
 */
namespace Encore.BL.PrescriptionConversion
{
    using Encore.DI;
    using Encore.DAL.Interface.Prescription;
    using Encore.DataContainers;
    using Encore.DataContainers.Prescription;
    using Encore.Utilities;
    using Zentevik.Obtedex.TherapyDataContainers.PSTD;
    using Zentevik.Obtedex.TherapyDataContainers.PSTD.V6;
    using Zentevik.Obtedex.TherapyDataContainers.PTD;
    using Zentevik.Obtedex.TherapyDataContainers;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Converter behind IUDFToRxConverter. Its only state is the list of trial-mode device codes
    /// set up in the constructor, so a single instance can serve repeated conversions.
    /// </summary>
    class Q60AndTorchAutoSeriesConverter : IUDFToRxConverter
    {
        /// <summary>
        /// Device codes, as returned by GetDeviceCodeFromUnitModelNumber, for which the four
        /// CPAP-family modes are replaced by their Trial variants before the mode lookup. Matching
        /// uses List.Contains, so it is exact and case-sensitive.
        /// </summary>
        private readonly List<String> BILEVEL_TRIAL_DEVICES;

        /// <summary>
        /// Fills the trial-device list with four fixed device codes: two base codes and the same
        /// two with an "_US" suffix.
        /// </summary>
        public Q60AndTorchAutoSeriesConverter()
        {
            this.BILEVEL_TRIAL_DEVICES = new List<String>();
            this.BILEVEL_TRIAL_DEVICES.Add( "REMstarAutoHTPhase1" );
            this.BILEVEL_TRIAL_DEVICES.Add( "REMstarPro60Series" );
            this.BILEVEL_TRIAL_DEVICES.Add( "REMstarAutoHTPhase1_US" );
            this.BILEVEL_TRIAL_DEVICES.Add( "REMstarPro60Series_US" );
        }

        /// <summary>
        /// Converts the last session in ptd. Returns null when there is no usable session, and
        /// otherwise whatever the private Convert returns, which can also be null.
        /// </summary>
        public DeviceRxData Convert(int patientID, PatientTherapyDeviceData ptd, DeviceRxData patientsPreviousRx, Double timeZoneOffSet)
        {
            // LastOrDefault takes the last entry in the collection's enumeration order. On an
            // empty collection it yields a default KeyValuePair whose Value is null, and the check
            // below catches that case.
            var latestSession = ptd.Sessions.Sessions.LastOrDefault();
            // A null Value covers both an empty session list and a last entry that has no data.
            // Either way there is nothing to convert.
            if ( latestSession.Value == null )
            {
                return null;
            }
            // The session key's Date becomes the interaction time, turned into UTC using the
            // caller's time-zone offset.
            DateTime interactionTime = Utility.ToUTCTime( latestSession.Key.Date, timeZoneOffSet );

            return this.Convert( patientID, patientsPreviousRx, interactionTime, latestSession.Value.TherapyMode, ptd.ModelNumber, ptd.SerialNumber, latestSession.Value.Prescription );
        }

        /// <summary>
        /// Converts one session record. The record must be a SessionInfoV6; any other SessionInfo
        /// subtype makes the casts throw InvalidCastException.
        /// </summary>
        public DeviceRxData Convert(int patientID, SessionInfo sessionInfo, DeviceRxData patientsPreviousRx, Double timeZoneOffSet)
        {
            // The session's EndTime, shifted to UTC with the supplied offset, is recorded as the
            // time of the device interaction.
            DateTime interactionTime = Utility.ToUTCTime( ( ( SessionInfoV6 ) sessionInfo ).EndTime, timeZoneOffSet );
            return this.Convert( patientID, patientsPreviousRx, interactionTime, ( ( SessionInfoV6 ) sessionInfo ).TherapyMode,
                                ( ( SessionInfoV6 ) sessionInfo ).DeviceModelNumber, ( ( SessionInfoV6 ) sessionInfo ).DeviceSerialNumber, ( ( SessionInfoV6 ) sessionInfo ).Prescription );
        }

        /// <summary>
        /// Core conversion shared by both overloads. It returns null when the reported prescription
        /// is empty or the model number maps to no device code. Otherwise it returns a new UnitRx
        /// in the Unlocked state, whose first settings set holds Mode, ModeAttribute and one entry
        /// per display setting.
        /// </summary>
        private DeviceRxData Convert(int patientID, DeviceRxData patientsPreviousRx, DateTime interactionTime, TherapyModes therapyMode, String modelNumber, String serialNumber, Dictionary<String, String> udfPrescription)
        {
            // TransformUDFRxtoDeviceRx indexes DeviceRxSettings[0] on the previous prescription
            // for its fallbacks. Creating an empty prescription here keeps that index valid when
            // the caller passes null or a prescription with no settings sets. In the second case
            // the caller's own object gains the new set, even when this method then returns null.
            if (patientsPreviousRx == null)
            {
                patientsPreviousRx = new DeviceRxData();
                patientsPreviousRx.CreatePrescription();
            }
            else if (patientsPreviousRx.DeviceRxSettings.Count == 0)
            {
                patientsPreviousRx.CreatePrescription();
            }

            // An empty dictionary means the device reported no prescription, so no new
            // prescription is built.
            if (udfPrescription.Count == 0)
            {
                return null;
            }

            // The data-access object is resolved by name from the DI container on every call. The
            // cast fails if the registered object does not implement IDeviceSupportDataAccess.
            IDeviceSupportDataAccess deviceSupportDataAccess = ( IDeviceSupportDataAccess ) DIContext.GetObject( "DeviceSupportDataAccess" );
            var deviceCode = deviceSupportDataAccess.GetDeviceCodeFromUnitModelNumber( modelNumber );

            // A model number with no known device code cannot be linked to a device definition, so
            // the conversion stops here.
            if (String.IsNullOrEmpty( deviceCode ))
            {
                return null;
            }

            // Device therapy modes are mapped to UnitModes. The "Extended" variants are then
            // folded into their base modes, so a later trial-device check only has to handle four
            // modes.
            UnitModes udfMode = TherapyModeUtilities.MapTherapyModes( therapyMode );

            // For example, CPAPPlusExtended becomes CPAP here, and on a trial device it then
            // becomes CPAPTrial below.
            if (udfMode == UnitModes.CPAPPlusExtended)
            {
                udfMode = UnitModes.CPAP;
            }

            if (udfMode == UnitModes.AutoCPAPPlusExtended)
            {
                udfMode = UnitModes.AutoCPAP;
            }

            String mode, modeAttribute;
            // On trial devices, only AutoCPAP, AutoCPAPPlus, CPAP and CPAPPlus are replaced. Any
            // other mode has no case in the switch and passes through unchanged.
            if (this.BILEVEL_TRIAL_DEVICES.Contains( deviceCode ))
            {
                switch (udfMode)
                {
                    case UnitModes.AutoCPAP:
                        udfMode = UnitModes.AutoCPAPTrial;
                        break;

                    case UnitModes.AutoCPAPPlus:
                        udfMode = UnitModes.AutoCPAPPlusTrial;
                        break;

                    case UnitModes.CPAP:
                        udfMode = UnitModes.CPAPTrial;
                        break;

                    case UnitModes.CPAPPlus:
                        udfMode = UnitModes.CPAPPlusTrial;
                        break;
                }
            }

            // The UnitModes value's integer is used as the database id. The lookup returns the
            // Mode and ModeAttribute strings, which both go into the prescription and select the
            // UI definition.
            deviceSupportDataAccess.GetModeAndModeAttributeFromDBID( ( int ) udfMode, out mode, out modeAttribute );

            // A fresh prescription is built instead of editing the previous one. The previous
            // prescription is only read for fallback values.
            DeviceRxData newRxData = new DeviceRxData();
            newRxData.CreatePrescription();
            newRxData.PatientID = patientID;
            DeviceRxSetting modeSetting = new DeviceRxSetting( "Mode", typeof( String ), mode );
            DeviceRxSetting modeAttributeSetting = new DeviceRxSetting( "ModeAttribute", typeof( String ), modeAttribute );
            // Mode and ModeAttribute go into the first settings set before the display settings
            // are added. The display settings are appended to the same set by
            // TransformUDFRxtoDeviceRx.
            newRxData.DeviceRxSettings[0].Add( modeSetting.ID, modeSetting );
            newRxData.DeviceRxSettings[0].Add( modeAttributeSetting.ID, modeAttributeSetting );
            newRxData.Device = deviceCode;
            newRxData.InteractionTime = interactionTime;
            // The circuit type is fixed at "NA", matching the circuit argument used to fetch the
            // UI definition below.
            newRxData.CircuitType = "NA";
            newRxData.Equipment.SerialNumber = serialNumber;

            // The display definition is chosen by device code, circuit "NA", mode and mode
            // attribute. Its groups and settings determine which settings the new prescription
            // will hold.
            var uiDefintion = DeviceDefinition.Parser.DeviceDefinitionUtilities.GetDeviceDefinition( typeof( DeviceDefinition.Parser.DeviceDefinitionBO ), deviceCode, "NA", mode, modeAttribute );

            // This call adds the display settings to newRxData in place and reads
            // patientsPreviousRx only for fallback values.
            this.TransformUDFRxtoDeviceRx( udfPrescription, uiDefintion, patientsPreviousRx, newRxData );
            // Type and lock state are set after the settings are filled, so the returned object is
            // finished only once this method returns.
            newRxData.PrescriptionType = PrescriptionTypes.UnitRx;
            newRxData.RxState = PrescriptionState.Unlocked;
            return newRxData;
        }

        /// <summary>
        /// Adds exactly one DeviceRxSetting to newRxData's first settings set for every display
        /// setting, taking groups in their Values enumeration order. Each setting's ID and
        /// ValueType come from the display setting. Its value comes from the reported dictionary
        /// where a key maps to that ID. Cases without a full fallback leave the value null when the
        /// key is absent or its value is not one the case handles.
        /// </summary>
        private void TransformUDFRxtoDeviceRx(Dictionary<String, String> udfPrescription, DeviceUIPrescriptionDefinition uiDefintion, DeviceRxData patientsPreviousRx, DeviceRxData newRxData)
        {
            foreach (DeviceDisplaySettingGroup uiSettingGroup in uiDefintion.DisplaySettingsGroups.Values)
            {
                foreach (DeviceDisplaySetting displaysetting in uiSettingGroup.DisplaySettings)
                {
                    // Starting from null means that, unless a branch assigns a value, the setting
                    // is stored with a null CurrentValue.
                    DeviceRxSetting deviceRxSetting = new DeviceRxSetting();
                    deviceRxSetting.ID = displaysetting.Id;
                    deviceRxSetting.ValueType = displaysetting.ValueType;
                    deviceRxSetting.CurrentValue = null;

                    String udfValue;
                    // Numeric strings are parsed with the invariant culture, so "7.5" reads as 7.5
                    // whatever the server locale is. Text that is not a number or a boolean throws
                    // FormatException and stops the whole conversion.
                    switch (displaysetting.Id)
                    {
                        // Pressure settings take no value from the previous prescription. A
                        // missing key leaves them null.
                        case "MinPressure":
                            if (udfPrescription.TryGetValue( "Minimum Pressure", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;
                        case "MaxPressure":
                            if (udfPrescription.TryGetValue( "Maximum Pressure", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;
                        case "CPAP":
                            if (udfPrescription.TryGetValue( "CPAPSetting", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;

                        case "IPAP":
                            if (udfPrescription.TryGetValue( "IPAPSetting", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;

                        case "EPAP":
                            if (udfPrescription.TryGetValue( "EPAPSetting", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;

                        case "MaxIPAP":
                            if (udfPrescription.TryGetValue( "MaxIPAPSetting", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;

                        case "MinEPAP":
                            if (udfPrescription.TryGetValue( "MinEPAPSetting", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;

                        case "MaxPressureSupport":
                            if (udfPrescription.TryGetValue( "MaxPressureSupportSetting", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;

                        case "MinPressureSupport":
                            if (udfPrescription.TryGetValue( "MinPressureSupportSetting", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;

                        // The AutoTrial limits reuse the same "Minimum Pressure" and "Maximum
                        // Pressure" keys as MinPressure and MaxPressure. Both pairs therefore get
                        // identical values when present.
                        case "AutoTrialMin":
                            if (udfPrescription.TryGetValue( "Minimum Pressure", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;

                        case "AutoTrialMax":
                            if (udfPrescription.TryGetValue( "Maximum Pressure", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;

                        // The baseline key either holds the exact phrase below (ignoring case) or
                        // a number. With the phrase, the value comes from the ninety-percent key,
                        // and stays null if that key is absent. Otherwise the baseline text itself
                        // is parsed; for example, "8" gives 8.
                        case "CPAPCheckPressure":
                            if (udfPrescription.TryGetValue( "BaselineCPAPCheckSetting", out udfValue ))
                            {
                                if (String.Equals( udfValue, "Use 90 Percent AutoTrial Pressure", StringComparison.OrdinalIgnoreCase ))
                                {
                                    if (udfPrescription.TryGetValue( "NinetyPctCPAPCheckSetting", out udfValue ))
                                    {
                                        deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                                    }
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                                }
                            }
                            break;

                        // The boolean text is stored as an integer flag: "True" gives 1 and
                        // "False" gives 0, matching case-insensitively.
                        case "OptiStart":
                            if (udfPrescription.TryGetValue( "EnableOptiStart", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( System.Convert.ToBoolean( udfValue, CultureInfo.InvariantCulture ), CultureInfo.InvariantCulture );
                            }
                            break;

                        // EZStart does not use a 0/1 flag. True gives 1, false gives 2, and a
                        // missing key keeps the definition default.
                        case "EZStart":
                            if (udfPrescription.TryGetValue( "GPAPActive", out udfValue ))
                            {
                                if (System.Convert.ToBoolean( udfValue, CultureInfo.InvariantCulture ) == true)
                                {
                                    deviceRxSetting.CurrentValue = 1;
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = 2;
                                }
                            }
                            else
                            {
                                deviceRxSetting.CurrentValue = displaysetting.CurrentValue;
                            }
                            break;
                        // Ramp is enabled (1) for any "Ramp Time" value other than "Disabled", for
                        // example "15". It stays null when the key is absent.
                        case "RampEnabled":
                            if (udfPrescription.TryGetValue( "Ramp Time", out udfValue ))
                            {
                                if (string.Equals( udfValue, "Disabled", StringComparison.OrdinalIgnoreCase ))
                                {
                                    deviceRxSetting.CurrentValue = 0;
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = 1;
                                }
                            }
                            break;

                        // A disabled ramp keeps the previous prescription's ramp time, or else the
                        // definition default, so the old time is kept for when the ramp is turned
                        // on again. Otherwise the text is read as whole minutes: "20" gives 20,
                        // and "20.5" throws.
                        case "RampTime":
                            if (udfPrescription.TryGetValue( "Ramp Time", out udfValue ))
                            {
                                if (string.Equals( udfValue, "Disabled", StringComparison.OrdinalIgnoreCase ))
                                {
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey( displaysetting.Id ))
                                    {
                                        deviceRxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][displaysetting.Id].CurrentValue;
                                    }
                                    else
                                    {
                                        deviceRxSetting.CurrentValue = displaysetting.CurrentValue;
                                    }
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = System.Convert.ToInt32( udfValue, CultureInfo.InvariantCulture );
                                }
                            }
                            break;

                        // The start pressure depends on two keys. Ramp Time "Disabled" keeps the
                        // previous value or default. Otherwise "Ramp Start Pressure" is used:
                        // "Disabled" again keeps the previous value or default, and a number like
                        // "4.5" gives 4.5. When that second key is missing, the value stays null.
                        case "RampStartPressure":
                            if (udfPrescription.TryGetValue( "Ramp Time", out udfValue ))
                            {
                                if (string.Equals( udfValue, "Disabled", StringComparison.OrdinalIgnoreCase ))
                                {
                                    if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey( displaysetting.Id ))
                                    {
                                        deviceRxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][displaysetting.Id].CurrentValue;
                                    }
                                    else
                                    {
                                        deviceRxSetting.CurrentValue = displaysetting.CurrentValue;
                                    }
                                }
                                else if (udfPrescription.TryGetValue( "Ramp Start Pressure", out udfValue ))
                                {
                                    // This branch is reached only when Ramp Time is present and
                                    // not "Disabled".
                                    if (string.Equals( udfValue, "Disabled", StringComparison.OrdinalIgnoreCase ))
                                    {
                                        if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey( displaysetting.Id ))
                                        {
                                            deviceRxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][displaysetting.Id].CurrentValue;
                                        }
                                        else
                                        {
                                            deviceRxSetting.CurrentValue = displaysetting.CurrentValue;
                                        }
                                    }
                                    else
                                    {
                                        deviceRxSetting.CurrentValue = System.Convert.ToDecimal( udfValue, CultureInfo.InvariantCulture );
                                    }
                                }
                            }
                            break;

                        // Rise-time lock shares the "Comfort Feature Locked" key with the flex
                        // locks below. Unlike them, it falls back to the definition default when
                        // the key is absent.
                        case "RiseTimeLock":
                            if (udfPrescription.TryGetValue( "Comfort Feature Locked", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( System.Convert.ToBoolean( udfValue, CultureInfo.InvariantCulture ), CultureInfo.InvariantCulture );
                            }
                            else
                            {
                                deviceRxSetting.CurrentValue = displaysetting.CurrentValue;
                            }
                            break;
                        // All six flex lock IDs read the same boolean key and become 1 or 0. With
                        // no key, the value stays null.
                        case "BiFlexLock":
                        case "CFlexPlusLock":
                        case "CFlexLock":
                        case "PFlexLock":
                        case "AFlexLock":
                        case "BasicFlexLock":
                            if (udfPrescription.TryGetValue( "Comfort Feature Locked", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( System.Convert.ToBoolean( udfValue, CultureInfo.InvariantCulture ), CultureInfo.InvariantCulture );
                            }
                            break;
                        // These four comfort levels share "Comfort Setting", parsed as an integer.
                        // With no key, the value stays null.
                        case "CFlexSetting":
                        case "AFlexSetting":
                        case "CFlexPlusSetting":
                        case "BiFlexSetting":
                            if (udfPrescription.TryGetValue( "Comfort Setting", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;

                        // Same source key as the flex settings above, but a missing key keeps the
                        // definition default instead of null.
                        case "RiseTimeSetting":
                        case "BasicFlexSetting":
                            if (udfPrescription.TryGetValue( "Comfort Setting", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( udfValue, CultureInfo.InvariantCulture );
                            }
                            else
                            {
                                deviceRxSetting.CurrentValue = displaysetting.CurrentValue;
                            }
                            break;

                        // A missing "HumidificationMethod" key leaves this setting null. A present
                        // key is mapped as described in the next comment.
                        case "HumidificationMode":
                            if (udfPrescription.TryGetValue( "HumidificationMethod", out udfValue ))
                            {
                                // The switch on strings is case-sensitive: "Classic" gives 2,
                                // "SystemOne" gives 1 and "HeatedTube" gives 0.
                                switch (udfValue)
                                {
                                    case "Classic":
                                        deviceRxSetting.CurrentValue = 2;
                                        break;
                                    case "SystemOne":
                                        deviceRxSetting.CurrentValue = 1;
                                        break;
                                    case "HeatedTube":
                                        deviceRxSetting.CurrentValue = 0;
                                        break;
                                    // Any other method text keeps the previous prescription's
                                    // humidification mode, or else the definition default.
                                    default:
                                        if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey( "HumidificationMode" ))
                                        {
                                            deviceRxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["HumidificationMode"].CurrentValue;
                                        }
                                        else
                                        {
                                            deviceRxSetting.CurrentValue = displaysetting.CurrentValue;
                                        }
                                        break;
                                }
                            }
                            break;

                        // The humidifier level is parsed as an integer when reported. Otherwise
                        // the previous prescription's value is kept, and the definition default is
                        // used when neither exists.
                        case "HumidifierSetting":
                            if (udfPrescription.TryGetValue( "HumidifierSetting", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( udfValue, CultureInfo.InvariantCulture );
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey( "HumidifierSetting" ))
                                {
                                    deviceRxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["HumidifierSetting"].CurrentValue;
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaysetting.CurrentValue;
                                }
                            }
                            break;

                        // Tube temperature comes from "HeatedTubeSetting", with the same
                        // previous-value-then-default fallback as the humidifier level.
                        case "TubeTemp":
                            if (udfPrescription.TryGetValue( "HeatedTubeSetting", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( udfValue, CultureInfo.InvariantCulture );
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey( "TubeTemp" ))
                                {
                                    deviceRxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["TubeTemp"].CurrentValue;
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaysetting.CurrentValue;
                                }
                            }
                            break;

                        // The reported level is used only when it parses to a positive integer. A
                        // value of "0" or below, or a missing key, falls back to the previous
                        // prescription, then to the default.
                        case "HumidityLevel":
                            Boolean humiditypresent = udfPrescription.TryGetValue( "HumidityLevelSetting", out udfValue );
                            // The && stops the conversion when the key is absent. When it is
                            // present, the value is parsed once here, without a culture argument,
                            // and again below with the invariant culture.
                            if (humiditypresent && System.Convert.ToInt32( udfValue ) > 0)
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( udfValue, CultureInfo.InvariantCulture );
                            }
                            else
                            {
                                if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey( "HumidityLevel" ))
                                {
                                    deviceRxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0]["HumidityLevel"].CurrentValue;
                                }
                                else
                                {
                                    deviceRxSetting.CurrentValue = displaysetting.CurrentValue;
                                }
                            }
                            break;
                        // Mask resistance and its lock are filled only from the reported keys.
                        // There is no fallback, so a missing key leaves null.
                        case "MaskResistance":
                            if (udfPrescription.TryGetValue( "Mask Resistance Setting", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;

                        case "MaskResistanceLock":
                            if (udfPrescription.TryGetValue( "Lock Mask Resistance", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( System.Convert.ToBoolean( udfValue, CultureInfo.InvariantCulture ), CultureInfo.InvariantCulture );
                            }
                            break;

                        // The reported tubing code is converted to a different stored number: 1
                        // becomes 15 and 0 becomes 22. Any other integer leaves the value null,
                        // and non-numeric text throws.
                        case "TubingType":
                            if (udfPrescription.TryGetValue( "Tubing Type Setting", out udfValue ))
                            {
                                int tubingType = System.Convert.ToInt32( udfValue, CultureInfo.InvariantCulture );
                                switch (tubingType)
                                {
                                    case 1:
                                        deviceRxSetting.CurrentValue = 15;
                                        break;
                                    case 0:
                                        deviceRxSetting.CurrentValue = 22;
                                        break;
                                }
                            }
                            break;
                        case "TubingTypeLock":
                            if (udfPrescription.TryGetValue( "Lock Tubing Type", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( System.Convert.ToBoolean( udfValue, CultureInfo.InvariantCulture ), CultureInfo.InvariantCulture );
                            }
                            break;

                        // The stored altitude is one less than the reported value. For example,
                        // "3" is stored as 2 and "1" as 0.
                        case "AltitudeCompensation":
                            if (udfPrescription.TryGetValue( "Altitude", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( udfValue, CultureInfo.InvariantCulture ) - 1;
                            }
                            break;

                        // Auto On, Auto Off and Mask Alert each match only the exact words
                        // "Disable" (0) and "Enable" (1). Any other text, or a missing key, leaves
                        // null.
                        case "AutoOn":
                            if (udfPrescription.TryGetValue( "Auto On", out udfValue ))
                            {
                                switch (udfValue)
                                {
                                    case "Disable":
                                        deviceRxSetting.CurrentValue = 0;
                                        break;
                                    case "Enable":
                                        deviceRxSetting.CurrentValue = 1;
                                        break;
                                }
                            }
                            break;

                        case "AutoOff":
                            if (udfPrescription.TryGetValue( "Auto Off", out udfValue ))
                            {
                                switch (udfValue)
                                {
                                    case "Disable":
                                        deviceRxSetting.CurrentValue = 0;
                                        break;
                                    case "Enable":
                                        deviceRxSetting.CurrentValue = 1;
                                        break;
                                }
                            }
                            break;

                        case "MaskAlert":
                            if (udfPrescription.TryGetValue( "Mask Alert", out udfValue ))
                            {
                                switch (udfValue)
                                {
                                    case "Disable":
                                        deviceRxSetting.CurrentValue = 0;
                                        break;
                                    case "Enable":
                                        deviceRxSetting.CurrentValue = 1;
                                        break;
                                }
                            }
                            break;

                        // The optional-screen permission is a boolean flag stored as 1 or 0, and
                        // stays null when not reported.
                        case "ViewOptionalScreen":
                            if (udfPrescription.TryGetValue( "Allow User To View Optional Screens", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( System.Convert.ToBoolean( udfValue, CultureInfo.InvariantCulture ), CultureInfo.InvariantCulture );
                            }
                            break;
                        // The AutoTrial duration is taken as a whole number when reported. It has
                        // no fallback.
                        case "AutoTrialDuration":
                            if (udfPrescription.TryGetValue( "AutoTrialDuration", out udfValue ))
                            {
                                deviceRxSetting.CurrentValue = System.Convert.ToInt32( udfValue, CultureInfo.InvariantCulture );
                            }
                            break;
                        // Display settings with no reported source copy the previous
                        // prescription's value for the same ID, or else the definition default.
                        // This keeps settings the device does not report.
                        default:
                            if (patientsPreviousRx.DeviceRxSettings[0].ContainsKey( displaysetting.Id ))
                            {
                                deviceRxSetting.CurrentValue = patientsPreviousRx.DeviceRxSettings[0][displaysetting.Id].CurrentValue;
                            }
                            else
                            {
                                deviceRxSetting.CurrentValue = displaysetting.CurrentValue;
                            }
                            break;
                    }
                    // Each display setting is added under its own ID, after the Mode and
                    // ModeAttribute entries added by Convert.
                    newRxData.DeviceRxSettings[0].Add( deviceRxSetting.ID, deviceRxSetting );
                }
            }
        }
    }
}
