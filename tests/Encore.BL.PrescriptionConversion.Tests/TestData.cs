/*
 * Builds converter inputs from flat key/value lists and reads converted settings back for the
 * assertions. Ptd and Session wrap the same settings in the two container types, and FromPtd and
 * FromSession feed them to the converter with a fixed patient ID and time offset. AssertHeader and
 * Value then inspect the first settings set of the result.
 */
using System;
using System.Collections.Generic;
using Encore.DataContainers.Prescription;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V6;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.BL.PrescriptionConversion.Tests
{
    /// <summary>
    /// Builds the inputs the tests convert and reads their results.
    /// </summary>
    internal static class TestData
    {
        /// <summary>
        /// Serves as both the PTD session key and the session EndTime, so the expected interaction
        /// times in the converter tests are derived from it.
        /// </summary>
        public static readonly DateTime SessionTime = new DateTime(2026, 3, 3, 22, 40, 0);

        public static Dictionary<string, string> Settings(params string[] keysAndValues)
        {
            var settings = new Dictionary<string, string>();
            // The arguments must come in key, value pairs. An odd count throws when i + 1 runs
            // past the end, and a repeated key makes Dictionary.Add throw.
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                settings.Add(keysAndValues[i], keysAndValues[i + 1]);
            }

            return settings;
        }

        public static PatientTherapyDeviceData Ptd(DeviceDataSource source, string model, TherapyModes mode, Dictionary<string, string> settings)
        {
            var ptd = new PatientTherapyDeviceData { DataSource = source, ModelNumber = model, SerialNumber = "SN-1" };
            // Exactly one session, keyed by SessionTime, so the converter has a single session to
            // read.
            ptd.Sessions.Sessions.Add(SessionTime, new TherapySession { TherapyMode = mode, Prescription = settings });
            return ptd;
        }

        public static SessionInfoV6 Session(DeviceDataSource source, string model, TherapyModes mode, Dictionary<string, string> settings)
        {
            return new SessionInfoV6
            {
                DataSource = source, DeviceModelNumber = model, DeviceSerialNumber = "SN-1", EndTime = SessionTime, TherapyMode = mode, Prescription = settings
            };
        }

        public static DeviceRxData Previous(params object[] idsAndValues)
        {
            var previous = new DeviceRxData();
            // This runs before the loop, which adds settings into the first entry of
            // DeviceRxSettings.
            previous.CreatePrescription();
            for (int i = 0; i < idsAndValues.Length; i += 2)
            {
                // The setting's type is the runtime type of its value, so 20 is stored as int and
                // 5.5m as decimal. A null value would fail at GetType.
                previous.DeviceRxSettings[0].Add((string)idsAndValues[i], new DeviceRxSetting((string)idsAndValues[i], idsAndValues[i + 1].GetType(), idsAndValues[i + 1]));
            }

            return previous;
        }

        public static DeviceRxData FromPtd(DeviceDataSource source, string model, TherapyModes mode, Dictionary<string, string> settings, DeviceRxData previous = null)
        {
            // Patient 7 and offset -5 are the values that AssertHeader and the interaction-time
            // test expect.
            return PrescriptionConverter.ConvertUDFRxToEncoreRx(7, Ptd(source, model, mode, settings), previous, -5);
        }

        public static DeviceRxData FromSession(DeviceDataSource source, string model, TherapyModes mode, Dictionary<string, string> settings, DeviceRxData previous = null)
        {
            return PrescriptionConverter.ConvertUDFRxToEncoreRx(7, Session(source, model, mode, settings), previous, -5);
        }

        /// <summary>
        /// Asserts the device, mode and mode attribute of a result, and what every converter sets
        /// alike.
        /// </summary>
        public static void AssertHeader(DeviceRxData rx, string device, string mode, string modeAttribute)
        {
            Assert.Equal(device, rx.Device);
            Assert.Equal(mode, rx.Value("Mode"));
            Assert.Equal(modeAttribute, rx.Value("ModeAttribute"));
            // 7 is the patient ID that FromPtd and FromSession always pass.
            Assert.Equal(7, rx.PatientID);
            Assert.Equal("NA", rx.CircuitType);
        }

        public static object Value(this DeviceRxData rx, string id)
        {
            // The value is returned boxed, so Assert.Equal matches only when the expected literal
            // has the stored type.
            return rx.DeviceRxSettings[0][id].CurrentValue;
        }
    }
}
