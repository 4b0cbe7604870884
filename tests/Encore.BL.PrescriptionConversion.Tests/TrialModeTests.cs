/*
 * Checks the device, mode and mode attribute produced when trial or extended therapy modes are
 * converted for the Q50, Q60 and Nirvana families. Each row is reduced to a header check through
 * AssertHeader.
 */
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using static Encore.BL.PrescriptionConversion.Tests.TestData;

namespace Encore.BL.PrescriptionConversion.Tests
{
    /// <summary>
    /// The mode remaps of the Q50, Q60 and Nirvana converters.
    /// </summary>
    public class TrialModeTests
    {
        /// <summary>
        /// For model 5020, the T and AVAPS modes move to REMstarProWithAutoIQ, and T becomes CPAP
        /// with a Trial attribute. Plain CPAP stays on REMstarProPR_US. For 5010,
        /// Mandibular_Repositioning becomes AutoAdjustPressure with Trial.
        /// </summary>
        [Theory]
        [InlineData("5020", TherapyModes.T, "REMstarProWithAutoIQ", "CPAP", "Trial")]
        [InlineData("5020", TherapyModes.CPAP, "REMstarProPR_US", "CPAP", "None")]
        [InlineData("5020", TherapyModes.AVAPS, "REMstarProWithAutoIQ", "AVAPS", "None")]
        [InlineData("5010", TherapyModes.Mandibular_Repositioning, "REMstarAutoPR", "AutoAdjustPressure", "Trial")]
        [InlineData("5010", TherapyModes.AutoCPAP, "REMstarAutoPR", "AutoCPAP", "None")]
        public void Q50_MovesTheUSDeviceAndRemapsTrialModes(string model, TherapyModes mode, string device, string unitMode, string modeAttribute)
        {
            AssertHeader(FromSession(DeviceDataSource.Q50, model, mode, Settings("Ramp Time", "10")), device, unitMode, modeAttribute);
        }

        [Theory]
        [InlineData("6010", TherapyModes.CPAPPlusExtended, "REMstarPro60Series", "CPAP", "Trial")]
        [InlineData("6010", TherapyModes.S, "REMstarPro60Series", "S", "None")]
        [InlineData("6020", TherapyModes.AutoCPAPPlusExtended, "Q60Series", "AutoCPAP", "None")]
        public void Q60_FoldsExtendedModesThenRemapsTrialDevices(string model, TherapyModes mode, string device, string unitMode, string modeAttribute)
        {
            // The rows go through the PTD overload with source Burke. Model 6010's extended CPAP
            // becomes CPAP with Trial, while model 6020's extended AutoCPAP becomes AutoCPAP with
            // no attribute.
            AssertHeader(FromPtd(DeviceDataSource.Burke, model, mode, Settings("Ramp Time", "10")), device, unitMode, modeAttribute);
        }

        [Theory]
        [InlineData(TherapyModes.PressureEnableAutoPressureSupportVariable, "AutoCPAPPressureSupportVariable")]
        [InlineData(TherapyModes.PressurePressureSupportFixed, "PressureSupportFixed")]
        public void Nirvana_FoldsPressureEnableAutoModeAndKeepsTrialModesOff(TherapyModes mode, string unitMode)
        {
            // Source Santiago with model 7010 yields device "Nirvana", and both modes keep the
            // attribute "None".
            AssertHeader(FromSession(DeviceDataSource.Santiago, "7010", mode, Settings("MinEPAPSetting", "5")), "Nirvana", unitMode, "None");
        }
    }
}
