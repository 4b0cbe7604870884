/*
 * Exercises the Nirvana conversion by passing text settings through FromPtd with model "7010" in
 * CPAP mode and reading back single setting values. Some cases also pass a previous prescription,
 * to show which values carry over from it and which are overwritten.
 */
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using static Encore.BL.PrescriptionConversion.Tests.TestData;

namespace Encore.BL.PrescriptionConversion.Tests
{
    /// <summary>
    /// How NirvanaRxHelper reads the device's text settings, seen through the converted prescription.
    /// </summary>
    public class NirvanaRxHelperTests
    {
        [Fact]
        public void DisabledRampWritesNoChangeAndKeepsThePreviousTimeAndStartPressure()
        {
            // The settings give ramp start pressure "6", while the previous prescription holds
            // time 20 and start pressure 5.5. The asserts show that a "Disabled" ramp time takes
            // neither value from the settings.
            var rx = FromPtd(DeviceDataSource.Nirvana, "7010", TherapyModes.CPAP, Settings("Ramp Time", "Disabled", "RampType", "Auto Ramp", "Ramp Start Pressure", "6"),
                Previous("RampTime", 20, "RampStartPressure", 5.5m));

            // With an enabled ramp, "Auto Ramp" gives 1, so -2 comes from the disabled path rather
            // than from the RampType text.
            Assert.Equal(-2, rx.Value("RampType"));
            Assert.Equal(20, rx.Value("RampTime"));
            // Value returns an object, so the expected literal must have the same type as the
            // stored value: here decimal 5.5m, not double 5.5.
            Assert.Equal(5.5m, rx.Value("RampStartPressure"));
        }

        [Fact]
        public void EnabledRampReadsTypeTimeAndStartPressureRoundedToOneDecimal()
        {
            var rx = FromPtd(DeviceDataSource.Nirvana, "7010", TherapyModes.CPAP, Settings("Ramp Time", "15", "RampType", "Auto Ramp", "Ramp Start Pressure", "4.25"));

            Assert.Equal(1, rx.Value("RampType"));
            Assert.Equal(15, rx.Value("RampTime"));
            // 4.25 becomes 4.3, not 4.2, so a midpoint is rounded upward rather than to the even
            // digit.
            Assert.Equal(4.3m, rx.Value("RampStartPressure"));
        }

        /// <summary>
        /// In the first row, "15mm HT" wins over the older key's "22mm" and gives 16. In the second
        /// row, the empty Rev1 text falls back to "12mm", which gives 12.
        /// </summary>
        [Theory]
        [InlineData("15mm HT", "22mm", 16)]
        [InlineData("", "12mm", 12)]
        public void TubingTypeReadsTheRev1KeyFirst(string rev1, string older, int tubingType)
        {
            var rx = FromPtd(DeviceDataSource.Nirvana, "7010", TherapyModes.CPAP, Settings("Tube Type Setting Rev1", rev1, "Tube Type Setting", older));

            Assert.Equal(tubingType, rx.Value("TubingType"));
        }

        /// <summary>
        /// "Classic" takes the level from "Humidifier Setting" (2) and disconnect mode 1.
        /// "HeatedTube" takes it from "Humidity Level Setting" (5) and disconnect mode 0.
        /// </summary>
        [Theory]
        [InlineData("Classic", 2, 1)]
        [InlineData("HeatedTube", 5, 0)]
        public void HumidificationStatusChoosesTheLevelKeyAndTheDisconnectMode(string status, int humidifier, int disconnectMode)
        {
            var rx = FromPtd(DeviceDataSource.Nirvana, "7010", TherapyModes.CPAP,
                Settings("Humidification Status", status, "Humidifier Setting", "2", "Humidity Level Setting", "5"));

            Assert.Equal(humidifier, rx.Value("Humidifier"));
            Assert.Equal(disconnectMode, rx.Value("HeatedTubeDisconnectHumidificationMode"));
        }

        [Fact]
        public void ModeVariantsSwitchAutoTrialAndEZStartOnAndOptiStartOff()
        {
            // The variant text is a comma-separated list. The previous OptiStart of 1 is forced to
            // 0 rather than kept.
            var rx = FromPtd(DeviceDataSource.Nirvana, "7010", TherapyModes.CPAP, Settings("Therapy Mode Variant", "GPAP,Auto-Trial"), Previous("OptiStart", 1));

            Assert.Equal(1, rx.Value("AutoTrial"));
            Assert.Equal(1, rx.Value("EZStart"));
            Assert.Equal(0, rx.Value("OptiStart"));
        }
    }
}
