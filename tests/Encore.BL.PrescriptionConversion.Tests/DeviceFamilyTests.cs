/*
 * Each test feeds one device family's data source, model number, reported therapy mode and
 * reported settings, with or without previous settings. It then checks the resulting header,
 * PrescriptionType, RxState and chosen setting values. The checks tell apart three sources: a
 * reported string converted to a value, a value taken from the previous settings when the report
 * lacks it, and a value that neither input supplies. For some families a previous value is given
 * but a different one is expected, which shows that the previous prescription is not used there.
 */
using System;
using Encore.DataContainers.Prescription;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using static Encore.BL.PrescriptionConversion.Tests.TestData;

namespace Encore.BL.PrescriptionConversion.Tests
{
    /// <summary>
    /// One conversion for each device family, through PrescriptionConverter, the database and the
    /// shipped definitions: a reported value, a previous-prescription fallback and a default.
    /// </summary>
    public class DeviceFamilyTests
    {
        [Fact]
        public void ASV4_FoldsTimedAsvIntoAsv()
        {
            // The reported mode TimedAsvDiscreteCurve is expected to come out as ASV. The reported
            // HumidityLevelSetting "0" still yields the previous HumidityLevel 2.
            var rx = FromPtd(DeviceDataSource.ASV4SystemOne, "9600", TherapyModes.TimedAsvDiscreteCurve,
                Settings("MaxPressureSetting", "18", "BackupBreathSetting", "Auto", "HumidityLevelSetting", "0", "Comfort Setting", "No Change"),
                Previous("TimedInspiration", 1.5m, "TubeTemp", 4, "HumidityLevel", 2));

            AssertHeader(rx, "ASV4", "ASV", "None");
            Assert.Equal(PrescriptionTypes.PrescriptionOn, rx.PrescriptionType);
            Assert.Equal(PrescriptionState.Confirmed, rx.RxState);
            Assert.Equal("SN-1", rx.Equipment.SerialNumber);
            Assert.Equal(18m, rx.Value("MaxPressure"));
            // BackupBreathSetting "Auto" is expected as BreathRate 1.
            Assert.Equal(1, rx.Value("BreathRate"));
            Assert.Equal(1.5m, rx.Value("TimedInspiration"));
            Assert.Equal(4, rx.Value("TubeTemp"));
            Assert.Equal(2, rx.Value("HumidityLevel"));
            // MaxEPAP and BiFlexSetting come from neither input; "Comfort Setting" "No Change"
            // still leaves BiFlexSetting at 0.
            Assert.Equal(15.0m, rx.Value("MaxEPAP"));
            Assert.Equal(0, rx.Value("BiFlexSetting"));
        }

        [Fact]
        public void ESS1SessionReadsTheSpacedHumidifierKey()
        {
            // Both the spaced and the unspaced humidifier key are reported, and the expected 4
            // shows that the spaced key wins over "HumidifierSetting" "1".
            var rx = FromSession(DeviceDataSource.ESS1, "9600", TherapyModes.Asv, Settings("Humidifier Setting", "4", "HumidifierSetting", "1"));

            AssertHeader(rx, "ASV4", "ASV", "None");
            Assert.Equal(4, rx.Value("HumidifierSetting"));
        }

        [Fact]
        public void VentFCV0_ReadsTheDeviceKeysAndKeepsTheRampTimeWhenDisabled()
        {
            // RampTime "Disabled" is expected to give RampEnabled 0 while RampTime keeps the
            // previous 20. PatientDisconnectAlarm "OFF" is expected to give DisconnectAlarm 0.
            var rx = FromSession(DeviceDataSource.FCV0, "1100", TherapyModes.ST,
                Settings("IPAPPressure", "14.5", "RampTime", "Disabled", "PatientDisconnectAlarm", "OFF"), Previous("RampTime", 20, "MaskType", 3));

            AssertHeader(rx, "VentFCV0", "ST", "None");
            Assert.Equal(PrescriptionTypes.UDF, rx.PrescriptionType);
            Assert.Equal(PrescriptionState.Ordered, rx.RxState);
            Assert.Equal(14.5m, rx.Value("IPAP"));
            Assert.Equal(0, rx.Value("RampEnabled"));
            Assert.Equal(20, rx.Value("RampTime"));
            Assert.Equal(3, rx.Value("MaskType"));
            Assert.Equal(0, rx.Value("DisconnectAlarm"));
            Assert.Equal(4.0m, rx.Value("RampStartPressure"));
            // EPAP is neither reported nor previous, and it is expected to have no value at all
            // rather than a default.
            Assert.Null(rx.Value("EPAP"));
        }

        [Fact]
        public void MerlinSeries_ReadsTheTriggerTypeAndFallsBackToThePreviousAlarms()
        {
            // TriggerType "FlowTrigger" is expected as 2. The timed inspiration and both alarms
            // come from the previous settings, and FlowCycleSensitivity 25 from neither input.
            var rx = FromPtd(DeviceDataSource.QSeries, "1200", TherapyModes.ST, Settings("IPAPPressure", "15", "TriggerType", "FlowTrigger"),
                Previous("TimedInspiration", 1.4m, "DisconnectAlarm", 15, "HighBreathRateAlarm", 40));

            AssertHeader(rx, "MerlinSeries", "ST", "None");
            Assert.Equal(PrescriptionTypes.UDFConversion, rx.PrescriptionType);
            Assert.Equal(PrescriptionState.BeingTested, rx.RxState);
            Assert.Equal(15m, rx.Value("IPAP"));
            Assert.Equal(2, rx.Value("TriggerType"));
            Assert.Equal(1.4m, rx.Value("TimedInspiration"));
            Assert.Equal(15, rx.Value("DisconnectAlarm"));
            Assert.Equal(40, rx.Value("HighBreathRateAlarm"));
            Assert.Equal(25, rx.Value("FlowCycleSensitivity"));
        }

        [Fact]
        public void VentFCV3_ReadsTheHumidificationMethodAndFallsBackForTheRampStartPressure()
        {
            // HumidificationMethod "SystemOne" is expected as HumidificationMode 1.
            // RampStartPressure falls back to the previous 5.5. No previous MaskType is given, so
            // MaskType is expected at 0.
            var rx = FromSession(DeviceDataSource.FCV3, "1300", TherapyModes.CPAP,
                Settings("CPAPPressure", "8.5", "HumidificationMethod", "SystemOne"), Previous("RampStartPressure", 5.5m));

            AssertHeader(rx, "VentFCV3", "CPAP", "None");
            Assert.Equal(PrescriptionTypes.UserAdjustmentDuringTherapy, rx.PrescriptionType);
            Assert.Equal(PrescriptionState.Active, rx.RxState);
            Assert.Equal(8.5m, rx.Value("CPAP"));
            Assert.Equal(1, rx.Value("HumidificationMode"));
            Assert.Equal(5.5m, rx.Value("RampStartPressure"));
            Assert.Equal(0, rx.Value("MaskType"));
        }

        [Fact]
        public void MerlinHTSeries_ReadsTheAvapsTargetsAndFallsBackToThePreviousHumidity()
        {
            // PSMax and TargetTidalVolume map to differently named settings, 12m and int 450. All
            // five previous values are expected to be kept.
            var rx = FromSession(DeviceDataSource.HTQSeries, "1400", TherapyModes.AVAPS, Settings("PSMax", "12", "TargetTidalVolume", "450"),
                Previous("HighBreathRateAlarm", 40, "TubeTemp", 4, "HumidityLevel", 2, "TimedInspiration", 1.1m, "DisconnectAlarm", 60));

            AssertHeader(rx, "MerlinHTSeries", "AVAPS", "None");
            Assert.Equal(PrescriptionTypes.AddedFromTherapyData, rx.PrescriptionType);
            Assert.Equal(PrescriptionState.Production, rx.RxState);
            Assert.Equal(12m, rx.Value("MaxPressureSupport"));
            Assert.Equal(450, rx.Value("TidalVolume"));
            Assert.Equal(40, rx.Value("HighBreathRateAlarm"));
            Assert.Equal(4, rx.Value("TubeTemp"));
            Assert.Equal(2, rx.Value("HumidityLevel"));
            Assert.Equal(1.1m, rx.Value("TimedInspiration"));
            Assert.Equal(60, rx.Value("DisconnectAlarm"));
            Assert.Equal(3, rx.Value("FlowTriggerSensitivity"));
        }

        [Fact]
        public void OmniLab_FoldsBackUpIntoDualLevelAndIgnoresThePreviousPrescription()
        {
            // BackUp is expected to be folded into DualLevel. The previous MaskType 3 is supplied
            // but 0 is expected, so the previous prescription is not used for this family.
            var rx = FromPtd(DeviceDataSource.OmniLab, "1500", TherapyModes.BackUp, Settings("IPAPPressure", "16", "LowSpO2Alarm", "88"), Previous("MaskType", 3));

            AssertHeader(rx, "OmniLab", "DualLevel", "None");
            Assert.Equal(PrescriptionTypes.UDF, rx.PrescriptionType);
            Assert.Equal(PrescriptionState.Completed, rx.RxState);
            Assert.Equal(16m, rx.Value("IPAP"));
            Assert.Equal(88, rx.Value("LowSpO2Alarm"));
            Assert.Null(rx.Value("EPAP"));
            Assert.Equal(0, rx.Value("MaskType"));
            Assert.Equal(SessionTime, rx.InteractionTime);
        }

        [Fact]
        public void DreamMapperVent_ReadsTheTimedBreathRateAndIgnoresThePreviousPrescription()
        {
            // With BackupBreathSetting "Fixed", BreathRate is expected to take
            // TimedBreathRateSetting 14, unlike "Auto" in the ASV4 test, which gives 1. The
            // previous MaskType is again not used.
            var rx = FromSession(DeviceDataSource.DreamMapper, "1600", TherapyModes.ST,
                Settings("IPAP", "13", "BackupBreathSetting", "Fixed", "TimedBreathRateSetting", "14"), Previous("MaskType", 3));

            AssertHeader(rx, "DreamMapperVent", "ST", "None");
            Assert.Equal(PrescriptionTypes.AddOn, rx.PrescriptionType);
            Assert.Equal(PrescriptionState.UDFRxEntered, rx.RxState);
            Assert.Equal(13m, rx.Value("IPAP"));
            Assert.Equal(14, rx.Value("BreathRate"));
            Assert.Equal(0, rx.Value("MaskType"));
            Assert.Equal(SessionTime, rx.InteractionTime);
        }

        [Fact]
        public void Q50_RemapsStOnATrialDevice()
        {
            // ST on this data source is expected to become mode BiLevel with attribute Trial. Here
            // the previous MaskType 3 is kept, unlike for OmniLab and DreamMapperVent.
            var rx = FromPtd(DeviceDataSource.Q50P, "5010", TherapyModes.ST, Settings("MinCPAPPressureSetting", "5", "Comfort Setting", "2"), Previous("MaskType", 3));

            AssertHeader(rx, "REMstarAutoPR", "BiLevel", "Trial");
            Assert.Equal(PrescriptionTypes.Unconfirmed_High, rx.PrescriptionType);
            Assert.Equal(PrescriptionState.AllocatedInUnit, rx.RxState);
            Assert.Equal(5m, rx.Value("AutoTrialMin"));
            Assert.Equal(2, rx.Value("BiFlexSetting"));
            Assert.Equal(3, rx.Value("MaskType"));
            Assert.Equal(0, rx.Value("RiseTimeLock"));
        }

        [Fact]
        public void Q60_RemapsAutoCpapOnATrialDevice()
        {
            // The single reported "Minimum Pressure" 6 is expected in both MinPressure and
            // AutoTrialMin. The reported HumidityLevelSetting "0" yields to the previous TubeTemp
            // and HumidityLevel.
            var rx = FromSession(DeviceDataSource.QSmart, "6010", TherapyModes.AutoCPAP, Settings("Minimum Pressure", "6", "HumidityLevelSetting", "0"),
                Previous("TubeTemp", 4, "HumidityLevel", 2));

            AssertHeader(rx, "REMstarPro60Series", "AutoCPAP", "Trial");
            Assert.Equal(PrescriptionTypes.UnitRx, rx.PrescriptionType);
            Assert.Equal(PrescriptionState.Unlocked, rx.RxState);
            Assert.Equal(6m, rx.Value("MinPressure"));
            Assert.Equal(6m, rx.Value("AutoTrialMin"));
            Assert.Equal(4, rx.Value("TubeTemp"));
            Assert.Equal(2, rx.Value("HumidityLevel"));
            Assert.Equal(2, rx.Value("EZStart"));
        }

        [Fact]
        public void Nirvana_FoldsPressureEnableModes()
        {
            // PressureEnablePressureSupportVariable is expected to fold into
            // PressureSupportVariable. "Comfort Setting" "0" is expected as BiFlexSetting 1 here,
            // while "2" stays 2 in the Q50 test.
            var rx = FromPtd(DeviceDataSource.Nirvana, "7010", TherapyModes.PressureEnablePressureSupportVariable,
                Settings("EPAPSetting", "6", "Comfort Setting", "0"), Previous("RiseTimeSetting", 3));

            AssertHeader(rx, "Nirvana", "PressureSupportVariable", "None");
            Assert.Equal(PrescriptionTypes.PTD, rx.PrescriptionType);
            Assert.Equal(PrescriptionState.Active, rx.RxState);
            Assert.Equal("SN-1", rx.Equipment.SerialNumber);
            Assert.Equal(6m, rx.Value("EPAP"));
            Assert.Equal(3, rx.Value("RiseTimeSetting"));
            Assert.Equal(1, rx.Value("BiFlexSetting"));
        }

        [Fact]
        public void ConvertToLocalThenUTCTimeKeepsTheClockTimeAsUtc()
        {
            // Utility.ToLocalTime at offset -5 moves 12:00 to 07:00, and ToUTCTime at -5 moves it
            // back to 12:00, so the round trip keeps the clock time.
            DateTime converted = PrescriptionConverter.ConvertToLocalThenUTCTime(SessionTime, -5);

            Assert.Equal(SessionTime, converted);
            // DateTime equality ignores Kind, so the Utc kind needs its own assertion.
            Assert.Equal(DateTimeKind.Utc, converted.Kind);
        }
    }
}
