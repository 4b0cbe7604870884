using System;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using static Encore.BL.PrescriptionConversion.Tests.TestData;

namespace Encore.BL.PrescriptionConversion.Tests
{
    public class PrescriptionConverterTests
    {
        [Fact]
        public void J11_FamiliesWithoutConverterGiveNullAndNullPtdThrows()
        {
            Assert.Null(FromPtd(DeviceDataSource.F2, "1100", TherapyModes.CPAP, Settings("CPAPPressure", "9")));
            Assert.Throws<ArgumentNullException>(() => PrescriptionConverter.ConvertUDFRxToEncoreRx(7, (Zentevik.Obtedex.TherapyDataContainers.PTD.PatientTherapyDeviceData)null, null, 0));
        }

        [Fact]
        public void J2_VentFCV0()
        {
            var rx = FromPtd(DeviceDataSource.FCV0, "1100", TherapyModes.ST, Settings("IPAPPressure", "14.5", "RampTime", "Disabled"), Previous("RampTime", 20));
            Assert.Equal("VentFCV0", rx.Device);
            Assert.Equal(14.5m, rx.Value("IPAP"));
            Assert.Equal(20, rx.Value("RampTime"));
            Assert.Equal(4.0m, rx.Value("RampStartPressure"));
        }
    }
}
