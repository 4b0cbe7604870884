/*
 * Checks PrescriptionConverter.ConvertUDFRxToEncoreRx: which device families and inputs give null
 * instead of a prescription, how each overload stamps the interaction time, and the exceptions
 * raised by DI lookup and device-definition lookup. Every conversion goes through the TestData
 * helpers, which fix patient 7 and offset -5.
 */
using System;
using System.Collections.Generic;
using Encore.BL.DeviceDefinition.Parser;
using Encore.DI;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using static Encore.BL.PrescriptionConversion.Tests.TestData;

namespace Encore.BL.PrescriptionConversion.Tests
{
    /// <summary>
    /// The dispatch, the conditions under which no prescription is produced, and the errors of the
    /// parts every conversion rests on.
    /// </summary>
    public class PrescriptionConverterTests
    {
        [Fact]
        public void FamiliesWithoutConverterGiveNullAndNullPtdThrows()
        {
            // None of these four sources yields a prescription, through either the PTD or the
            // session overload.
            foreach (DeviceDataSource source in new[] { DeviceDataSource.F2, DeviceDataSource.F5, DeviceDataSource.BLUES, DeviceDataSource.AlwaysOnAutoSet })
            {
                Assert.Null(FromPtd(source, "1100", TherapyModes.CPAP, Settings("CPAPPressure", "9")));
                Assert.Null(FromSession(source, "1100", TherapyModes.CPAP, Settings("CPAPPressure", "9")));
            }

            // The cast to PatientTherapyDeviceData picks the PTD overload for a null argument.
            // That overload throws instead of returning null.
            Assert.Throws<ArgumentNullException>(() => PrescriptionConverter.ConvertUDFRxToEncoreRx(7, (PatientTherapyDeviceData)null, null, 0));
        }

        [Theory]
        [InlineData(DeviceDataSource.ASV4)]
        [InlineData(DeviceDataSource.FCV0)]
        [InlineData(DeviceDataSource.QSeries)]
        [InlineData(DeviceDataSource.FCV3)]
        [InlineData(DeviceDataSource.HTQSeries)]
        [InlineData(DeviceDataSource.OmniLab)]
        [InlineData(DeviceDataSource.DreamMapper)]
        [InlineData(DeviceDataSource.Q50)]
        [InlineData(DeviceDataSource.Q60Series)]
        [InlineData(DeviceDataSource.Nirvana)]
        public void UnknownModelNumberOrNoSessionGivesNull(DeviceDataSource source)
        {
            // Ptd always adds one session, so clearing the collection is the only way to get a PTD
            // with no sessions.
            var noSession = Ptd(source, "1100", TherapyModes.CPAP, Settings());
            noSession.Sessions.Sessions.Clear();

            // "0000" is not a known model for any of these sources, so even a non-empty
            // prescription gives null.
            Assert.Null(FromPtd(source, "0000", TherapyModes.CPAP, Settings("CPAPPressure", "9")));
            Assert.Null(PrescriptionConverter.ConvertUDFRxToEncoreRx(7, noSession, null, -5));
        }

        [Theory]
        [InlineData(DeviceDataSource.ASV4, "9600")]
        [InlineData(DeviceDataSource.FCV0, "1100")]
        [InlineData(DeviceDataSource.QSeries, "1200")]
        [InlineData(DeviceDataSource.FCV3, "1300")]
        [InlineData(DeviceDataSource.HTQSeries, "1400")]
        [InlineData(DeviceDataSource.OmniLab, "1500")]
        [InlineData(DeviceDataSource.DreamMapper, "1600")]
        [InlineData(DeviceDataSource.Q50, "5010")]
        [InlineData(DeviceDataSource.Q60Series, "6020")]
        public void EmptyPrescriptionGivesNull(DeviceDataSource source, string model)
        {
            // Each source is paired with a model the other tests show it accepts, so the null
            // result comes from the empty settings alone.
            Assert.Null(FromSession(source, model, TherapyModes.CPAP, Settings()));
        }

        [Fact]
        public void SessionOverloadStampsTheEndTimeAndPtdOverloadTheSessionDate()
        {
            var settings = Settings("CPAPPressure", "9");

            // The offset of -5 adds five hours in both cases. The PTD overload starts from the
            // session's date, midnight on 3 March, and gives 05:00. The session overload starts
            // from the end time, 22:40 on 3 March, and gives 03:40 on 4 March.
            Assert.Equal(new DateTime(2026, 3, 3, 5, 0, 0), FromPtd(DeviceDataSource.FCV0, "1100", TherapyModes.CPAP, settings).InteractionTime);
            Assert.Equal(new DateTime(2026, 3, 4, 3, 40, 0), FromSession(DeviceDataSource.FCV0, "1100", TherapyModes.CPAP, settings).InteractionTime);
        }

        [Fact]
        public void UnknownDIContextNameThrowsWithTheName()
        {
            // An unregistered name surfaces as KeyNotFoundException, and the message carries the
            // name that was asked for.
            var error = Assert.Throws<KeyNotFoundException>(() => DIContext.GetObject("NoSuchObject"));

            Assert.Contains("NoSuchObject", error.Message);
        }

        [Fact]
        public void DeviceOrModeWithoutDefinitionThrowsWithWhatWasAsked()
        {
            // FCV0 model 1100 converts in CPAP but not in AutoCPAP. The error names the device
            // 'VentFCV0' and the missing mode.
            var noMode = Assert.Throws<ArgumentException>(() => FromPtd(DeviceDataSource.FCV0, "1100", TherapyModes.AutoCPAP, Settings("CPAPPressure", "9")));
            var noDevice = Assert.Throws<ArgumentException>(() =>
                DeviceDefinitionUtilities.GetDeviceDefinition(typeof(DeviceDefinitionBO), "NoSuchDevice", "NA", "CPAP", "None"));

            Assert.Contains("'VentFCV0'", noMode.Message);
            Assert.Contains("'AutoCPAP'", noMode.Message);
            // A direct lookup of an unknown device name also reports that name in quotes.
            Assert.Contains("'NoSuchDevice'", noDevice.Message);
        }
    }
}
