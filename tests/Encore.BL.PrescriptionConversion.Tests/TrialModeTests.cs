using Encore.DataContainers.Prescription;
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
        private static void AssertDeviceAndMode(DeviceRxData rx, string device, string mode, string modeAttribute)
        {
            Assert.Equal(device, rx.Device);
            Assert.Equal(mode, rx.Value("Mode"));
            Assert.Equal(modeAttribute, rx.Value("ModeAttribute"));
        }

        [Theory]
        [InlineData("5020", TherapyModes.T, "REMstarProWithAutoIQ", "CPAP", "Trial")]
        [InlineData("5020", TherapyModes.CPAP, "REMstarProPR_US", "CPAP", "None")]
        [InlineData("5010", TherapyModes.Mandibular_Repositioning, "REMstarAutoPR", "AutoAdjustPressure", "Trial")]
        [InlineData("5010", TherapyModes.AutoCPAP, "REMstarAutoPR", "AutoCPAP", "None")]
        public void Q50_MovesTheUSDeviceAndRemapsTrialModes(string model, TherapyModes mode, string device, string unitMode, string modeAttribute)
        {
            AssertDeviceAndMode(FromSession(DeviceDataSource.Q50, model, mode, Settings("Ramp Time", "10")), device, unitMode, modeAttribute);
        }

        [Theory]
        [InlineData("6010", TherapyModes.CPAPPlusExtended, "CPAP", "Trial")]
        [InlineData("6010", TherapyModes.S, "S", "None")]
        [InlineData("6020", TherapyModes.AutoCPAPPlusExtended, "AutoCPAP", "None")]
        public void Q60_FoldsExtendedModesThenRemapsTrialDevices(string model, TherapyModes mode, string unitMode, string modeAttribute)
        {
            var rx = FromPtd(DeviceDataSource.Burke, model, mode, Settings("Ramp Time", "10"));

            Assert.Equal(unitMode, rx.Value("Mode"));
            Assert.Equal(modeAttribute, rx.Value("ModeAttribute"));
        }

        [Fact]
        public void Nirvana_FoldsPressureEnableAutoModeAndKeepsTrialModesOff()
        {
            AssertDeviceAndMode(FromSession(DeviceDataSource.Santiago, "7010", TherapyModes.PressureEnableAutoPressureSupportVariable, Settings("MinEPAPSetting", "5")),
                "Nirvana", "AutoCPAPPressureSupportVariable", "None");
        }
    }
}
