/*
 * Builds a prescription for one device and mode by walking that device's display-settings
 * definition and giving each setting a value. The constructor creates the result object once, with
 * the patient, device, time, mode and mode attribute. Map then adds one setting per display
 * definition and marks the result as an active PTD prescription. For each setting, MapSetting
 * starts from the patient's previous prescription value, or the definition's default when there is
 * none, and overrides it with the value that NirvanaRxHelper parses from the text dictionary when
 * that value is present.
 */
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Encore.BL.PrescriptionConversion.Helpers
{
    /// <summary>
    /// Class that maps the UDF from the PTD to a DeviceRxData for Nirvana config
    /// </summary>
    internal class NirvanaRxMapper
    {
        /// <summary>
        /// Gets or sets the device definition.
        /// </summary>
        /// <value>The device definition.</value>
        public DeviceUIPrescriptionDefinition DeviceDefinition { get; set; }
        /// <summary>
        /// Gets or sets the patients previous rx.
        /// </summary>
        /// <value>The patients previous rx.</value>
        public DeviceRxData PatientsPreviousRx { get; set; }

        /// <summary>
        /// The constructor has to store PatientsPreviousRx and DeviceDefinition before Map runs,
        /// because MapSetting reads both of them for every setting.
        /// </summary>
        public NirvanaRxMapper(int patientID, DateTime interactionTime, string device, string rxMode, string rxModeAttribute,
            DeviceUIPrescriptionDefinition deviceDefinition, DeviceRxData patientsPreviousRx)
        {
            DeviceDefinition = deviceDefinition;
    
            PatientsPreviousRx = patientsPreviousRx;
            _newRxData = SetupRx(patientID, interactionTime, device, rxMode, rxModeAttribute);
       }

        /// <summary>
        /// Created once in the constructor; every Map call adds into this same object and returns
        /// it.
        /// </summary>
        private DeviceRxData _newRxData;

        /// <summary>
        /// Sets up RX
        /// </summary>
        /// <param name="patientID">Patient's ID</param>
        /// <param name="device">Device Name</param>
        /// <param name="rxMode">Rx Mode</param>
        /// <param name="rxModeAttribute">Rx ModeAttribute</param>
        /// <returns>DeviceRxdata object with data from the PTD</returns>
        private DeviceRxData SetupRx(int patientID, DateTime interactionTime, string device, string rxMode,
           string rxModeAttribute)
        {
            DeviceRxData newRx = new DeviceRxData();
            // The settings are written into DeviceRxSettings[0] straight after this call, so this
            // code relies on CreatePrescription having added that first settings collection.
            newRx.CreatePrescription();
            newRx.PatientID = patientID;

            DeviceRxSetting mode = new DeviceRxSetting("Mode", typeof(string), rxMode);
            DeviceRxSetting modeAttribute = new DeviceRxSetting("ModeAttribute", typeof(string), rxModeAttribute);
            // Mode and ModeAttribute are added before any display setting, so they are always the
            // first two entries in the settings collection.
            newRx.DeviceRxSettings[0].Add(mode.ID, mode);
            newRx.DeviceRxSettings[0].Add(modeAttribute.ID, modeAttribute);
            newRx.Device = device;
            newRx.InteractionTime = interactionTime;
            newRx.CircuitType = CircuitTypes.NA.ToString();

            return newRx;
        }

        /// <summary>
        /// Maps the UDF prescription to DeviceRxData
        /// </summary>
        /// <param name="udfPrescription">Dictionary parsed from UDF</param>
        /// <returns>DeviceRxData values parsed from UDF</returns>
        public DeviceRxData Map(Dictionary<string, string> udfPrescription)
        {
            // One helper wraps the dictionary for the whole walk; since its properties parse on
            // each access, repeated reads inside MapSetting parse the text again.
            NirvanaRxHelper rxHelper = new NirvanaRxHelper(udfPrescription);

            // The settings are visited group by group in the order their collections enumerate,
            // and each display setting produces exactly one entry keyed by its Id.
            foreach (var group in DeviceDefinition.DisplaySettingsGroups.Values)
            {
                foreach (var deviceSetting in group.DisplaySettings)
                {
                    DeviceRxSetting newRxSetting = MapSetting(deviceSetting, rxHelper);
                    _newRxData.DeviceRxSettings[0].Add(newRxSetting.ID, newRxSetting);
                }
            }

            // The type and state are set only after every setting has been added.
            _newRxData.PrescriptionType = PrescriptionTypes.PTD;
            _newRxData.RxState = PrescriptionState.Active;

            return _newRxData;
        }

        /// <summary>
        /// Checks if the prescription has incoming setting ID
        /// </summary>
        /// <param name="settingId">Incoming rx setting ID</param>
        /// <returns></returns>
        private bool PatientRxHasSetting(string settingId)
        {
            bool isRxHasSetting = false;

            // Checks the count before indexing [0], so a previous prescription with no settings
            // collections reports no setting instead of failing.
            if (PatientsPreviousRx.DeviceRxSettings.Count > 0)
            {
                if (PatientsPreviousRx.DeviceRxSettings[0].ContainsKey(settingId))
                    isRxHasSetting = true;
            }

            return isRxHasSetting;
        }

        /// <summary>
        /// Returns previous patient prescription setting value
        /// </summary>
        /// <param name="settingId">Incoming rx setting ID</param>
        /// <returns></returns>
        private object PatientRxSettingValue(string settingId)
        {
            // Callers must check PatientRxHasSetting first, because this indexes both [0] and the
            // setting Id directly.
            return PatientsPreviousRx.DeviceRxSettings[0][settingId].CurrentValue;
        }


        /// <summary>
        /// Maps the device setting for the the corresponding NirvanaRxHelper
        /// </summary>
        /// <param name="deviceSetting">The associated device setting for the corresponding setting to be mapped</param>
        /// <param name="rxhelper">The RxHelper class containing UDF mappings</param>
        /// <returns>The DeviceRxSetting for the corresponding setting being mapped, -- If no mapped setting is found, the device UI preference will be assigned</returns>
        private DeviceRxSetting MapSetting(DeviceDisplaySetting deviceSetting, NirvanaRxHelper rxhelper)
        {
            DeviceRxSetting mappedSetting = new DeviceRxSetting();
            mappedSetting.ID = deviceSetting.Id;
            // The Id and value type always come from the device definition, so the result matches
            // the device's layout even when the value comes from another source.
            mappedSetting.ValueType = deviceSetting.ValueType;

            // Baseline value: the patient's previous value wins over the definition default, and
            // the switch below replaces it only when the parsed input supplies something.
            if (PatientRxHasSetting(deviceSetting.Id))
            {
                mappedSetting.CurrentValue = PatientRxSettingValue(deviceSetting.Id);
            }
            else
            {
                mappedSetting.CurrentValue = deviceSetting.CurrentValue;
            }

            // Most cases leave the baseline untouched when the helper returns null. Boolean values
            // are stored as 0 or 1 through Convert.ToInt32, and numeric values are stored as plain
            // int or decimal.
            switch (deviceSetting.Id)
            {
                case "AutoTrial":
                    // Only a true auto-trial is written, as 1; when the variant is absent, the
                    // previous or default value is kept rather than forced to 0.
                    if (rxhelper.IsAutoTrial)
                        mappedSetting.CurrentValue = Convert.ToInt32(rxhelper.IsAutoTrial, CultureInfo.InvariantCulture);
                    break;
                case "AutoTrialDuration":
                    if (rxhelper.AutoTrialDuration != null)
                        mappedSetting.CurrentValue = rxhelper.AutoTrialDuration.Value;
                    break;
                case "AutoTrialMin":
                    if (rxhelper.AutoTrialMinPressure != null)
                        mappedSetting.CurrentValue = rxhelper.AutoTrialMinPressure.Value;
                    break;
                case "AutoTrialMax":
                    if (rxhelper.AutoTrialMaxPressure != null)
                        mappedSetting.CurrentValue = rxhelper.AutoTrialMaxPressure.Value;
                    break;
                case "CPAP":
                    if (rxhelper.CPAP != null)
                        mappedSetting.CurrentValue = rxhelper.CPAP;
                    break;
                case "CPAPCheckPressure":
                    if (rxhelper.CPAPCheck != null)
                        mappedSetting.CurrentValue = rxhelper.CPAPCheck;
                    break;
                case "IPAP":
                    if (rxhelper.IPAP != null)
                        mappedSetting.CurrentValue = rxhelper.IPAP.Value;
                    break;
                case "EPAP":
                    if (rxhelper.EPAP != null)
                        mappedSetting.CurrentValue = rxhelper.EPAP.Value;
                    break;
                case "MinPressure":
                    if (rxhelper.MinPressure != null)
                        mappedSetting.CurrentValue = rxhelper.MinPressure.Value;
                    break;
                case "MaxPressure":
                    if (rxhelper.MaxPressure != null)
                        mappedSetting.CurrentValue = rxhelper.MaxPressure.Value;
                    break;
                case "MaxIPAP":
                    if (rxhelper.MaxIPAP != null)
                        mappedSetting.CurrentValue = rxhelper.MaxIPAP.Value;
                    break;
                case "MinEPAP":
                    if (rxhelper.MinEPAP != null)
                        mappedSetting.CurrentValue = rxhelper.MinEPAP.Value;
                    break;
                case "MaxPressureSupport":
                    if (rxhelper.MaxPressureSupport != null)
                        mappedSetting.CurrentValue = rxhelper.MaxPressureSupport.Value;
                    break;
                case "MinPressureSupport":
                    if (rxhelper.MinPressureSupport != null)
                        mappedSetting.CurrentValue = rxhelper.MinPressureSupport.Value;
                    break;
                case "RiseTimeLock":
                case "BiFlexLock":
                case "CFlexPlusLock":
                case "CFlexLock":
                case "PFlexLock":
                case "AFlexLock":
                case "FlexLock":
                    // All seven lock Ids share the single "Comfort Feature Locked" entry, so
                    // whichever comfort feature the mode shows gets the same lock value.
                    if (rxhelper.ComfortFeatureLocked != null)
                        mappedSetting.CurrentValue = Convert.ToInt32(rxhelper.ComfortFeatureLocked.Value, CultureInfo.InvariantCulture);
                    break;
                case "RiseTimeSetting":
                case "CFlexSetting":
                case "AFlexSetting":
                case "CFlexPlusSetting":
                case "BiFlexSetting":
                    // All comfort setting Ids share "Comfort Setting"; because the helper turns
                    // values of zero or less into null, a zero keeps the baseline value.
                    if (rxhelper.ComfortFeatureSetting != null)
                        mappedSetting.CurrentValue = rxhelper.ComfortFeatureSetting.Value;
                    break;
                case "RampType":
                    // When the ramp is off, RampType is -2, so this writes -2 even though the
                    // RampTime case below keeps the baseline.
                    if (rxhelper.RampType != null)
                        mappedSetting.CurrentValue = rxhelper.RampType.Value;
                    break;
                case "RampTime":
                    // RampTime reads 0 for "Disabled" as well as for missing or unreadable text,
                    // so in all of those cases the previous or default ramp time stays.
                    if (rxhelper.RampTime > 0)
                        mappedSetting.CurrentValue = rxhelper.RampTime;
                    break;
                case "RampStartPressure":
                    if (rxhelper.RampStartPressure != null)
                        mappedSetting.CurrentValue = rxhelper.RampStartPressure.Value;
                    break;
                case "AutoOff":
                    if (rxhelper.AutoOffEnabled != null)
                        mappedSetting.CurrentValue = Convert.ToInt32(rxhelper.AutoOffEnabled.Value, CultureInfo.InvariantCulture);
                    break;
                case "AutoOn":
                    if (rxhelper.AutoOnEnabled != null)
                        mappedSetting.CurrentValue = Convert.ToInt32(rxhelper.AutoOnEnabled.Value, CultureInfo.InvariantCulture);
                    break;
                case "ViewOptionalScreen":
                    if (rxhelper.ViewOptionalScreen != null)
                        mappedSetting.CurrentValue = Convert.ToInt32(rxhelper.ViewOptionalScreen.Value, CultureInfo.InvariantCulture);
                    break;
                case "EZStart":
                    // Unlike most cases, this always overwrites the value: it writes 1 when "GPAP"
                    // or "EZAutoStart" is in the mode variant list and 0 otherwise, whatever the
                    // baseline was.
                    mappedSetting.CurrentValue = Convert.ToInt32(rxhelper.GPAPEnabled, CultureInfo.InvariantCulture);
                    break;
                case "OptiStart":
                    // Also always overwritten: 1 when "Opti-Start" is listed, otherwise 0.
                    mappedSetting.CurrentValue = Convert.ToInt32(rxhelper.OptiStartEnabled, CultureInfo.InvariantCulture);
                    break;
                case "TubeTemp":
                    if (rxhelper.TubeTemp != null)
                        mappedSetting.CurrentValue = rxhelper.TubeTemp.Value;
                    break;
                case "Humidifier":
                    // The helper picks the humidity key from "Humidification Status", so an
                    // unknown or missing status keeps the baseline level.
                    if (rxhelper.Humidifier != null)
                    {
                        mappedSetting.CurrentValue = rxhelper.Humidifier.Value;
                    }
                    break;
                case "HeatedTubeDisconnectHumidificationMode":
                    if (rxhelper.HumidificationMode != null)
                        mappedSetting.CurrentValue = rxhelper.HumidificationMode.Value;
                    break;
                case "MaskResistance":
                    if (rxhelper.MaskResistance != null)
                        mappedSetting.CurrentValue = rxhelper.MaskResistance.Value;
                    break;
                case "MaskResistanceLock":
                    if (rxhelper.MaskResistanceLock != null)
                        mappedSetting.CurrentValue = Convert.ToInt32(rxhelper.MaskResistanceLock.Value, CultureInfo.InvariantCulture);
                    break;
                case "TubingType":
                    if (rxhelper.TubingType != null)
                        mappedSetting.CurrentValue = rxhelper.TubingType.Value;
                    break;
                case "TubingTypeLock":
                    if (rxhelper.TubingTypeLock != null)
                        mappedSetting.CurrentValue = Convert.ToInt32(rxhelper.TubingTypeLock, CultureInfo.InvariantCulture);
                    break;
                default:
                    // Settings without a parsed counterpart keep the previous prescription's
                    // value, or the definition default. This indexes [0] without a count check, so
                    // the previous prescription must already hold a settings collection.
                    if (PatientsPreviousRx.DeviceRxSettings[0].ContainsKey(deviceSetting.Id))
                        mappedSetting.CurrentValue = PatientsPreviousRx.DeviceRxSettings[0][deviceSetting.Id].CurrentValue;
                    else
                        mappedSetting.CurrentValue = deviceSetting.CurrentValue;
                    break;
            }

            return mappedSetting;
        }
    }
}
