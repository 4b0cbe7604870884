/*
 * Reads a JSON description of a device, its sessions and optionally a previous prescription,
 * converts it with PrescriptionConverter and prints the result. Without --session, all sessions go
 * into one PatientTherapyDeviceData and one prescription is printed. With --session, each session
 * becomes its own SessionInfoV6 and is converted and printed on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Encore.BL.PrescriptionConversion;
using Encore.DataContainers.Prescription;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V6;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.Examples.ConvertPrescription
{
    /// <summary>
    /// Converts the device data in a JSON input file through PrescriptionConverter and prints the
    /// new prescription: from the whole PTD, or with --session from each session as a V6 summary.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The path is the first argument that is not the flag, so the flag may come before or
            // after it. With no arguments, or only --session, path is null and the usage line is
            // shown with exit code 2.
            string path = args.FirstOrDefault(a => a != "--session");
            if (path == null)
            {
                Console.Error.WriteLine("usage: ConvertPrescription INPUT.json [--session]");
                return 2;
            }

            // Case-insensitive names let the JSON write patientId or PatientId. The enum converter
            // reads DataSource and TherapyMode from their names, such as "ESS1" or "AutoCPAP".
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, Converters = { new JsonStringEnumConverter() } };
            Input input = JsonSerializer.Deserialize<Input>(File.ReadAllText(path), options);

            if (args.Contains("--session"))
            {
                foreach (SessionInput session in input.Sessions)
                {
                    var sessionInfo = new SessionInfoV6
                    {
                        DataSource = input.DataSource,
                        DeviceModelNumber = input.ModelNumber,
                        DeviceSerialNumber = input.SerialNumber,
                        EndTime = session.Time,
                        TherapyMode = session.TherapyMode,
                        Prescription = session.Settings
                    };
                    // Each session gets its own conversion and printed block. PreviousPrescription
                    // builds a new DeviceRxData on every call, so no two conversions share one
                    // object.
                    Print(PrescriptionConverter.ConvertUDFRxToEncoreRx(input.PatientId, sessionInfo, PreviousPrescription(input), input.TimeZoneOffset));
                }
            }
            else
            {
                var ptd = new PatientTherapyDeviceData { DataSource = input.DataSource, ModelNumber = input.ModelNumber, SerialNumber = input.SerialNumber };
                foreach (SessionInput session in input.Sessions)
                {
                    // SortedList keeps the sessions ordered by Time, whatever their order in the
                    // JSON. Two sessions with the same Time make Add throw.
                    ptd.Sessions.Sessions.Add(session.Time, new TherapySession { TherapyMode = session.TherapyMode, Prescription = session.Settings });
                }

                Print(PrescriptionConverter.ConvertUDFRxToEncoreRx(input.PatientId, ptd, PreviousPrescription(input), input.TimeZoneOffset));
            }

            return 0;
        }

        /// <summary>
        /// The previous prescription's settings: whole numbers as int, other numbers as decimal.
        /// </summary>
        private static DeviceRxData PreviousPrescription(Input input)
        {
            if (input.PreviousPrescription == null)
            {
                return null;
            }

            var previous = new DeviceRxData();
            // CreatePrescription adds settings group 0, which the loop below writes to; without it
            // the index would be out of range.
            previous.CreatePrescription();
            foreach (KeyValuePair<string, JsonElement> setting in input.PreviousPrescription)
            {
                int whole;
                // Strings stay strings; a number that fits Int32 becomes int and any other becomes
                // decimal. For example, 4 gives int 4 and 1.5 gives decimal 1.5.
                object value = setting.Value.ValueKind != JsonValueKind.Number ? setting.Value.GetString()
                    : setting.Value.TryGetInt32(out whole) ? whole : setting.Value.GetDecimal();
                previous.DeviceRxSettings[0].Add(setting.Key, new DeviceRxSetting(setting.Key, value.GetType(), value));
            }

            return previous;
        }

        private static void Print(DeviceRxData rx)
        {
            if (rx == null)
            {
                Console.WriteLine("No prescription was produced.");
                return;
            }

            Dictionary<string, DeviceRxSetting> settings = rx.DeviceRxSettings[0];
            Console.WriteLine("Device:             " + rx.Device);
            // The indexer throws KeyNotFoundException when a result lacks Mode or ModeAttribute.
            Console.WriteLine("Mode:               " + settings["Mode"].CurrentValue);
            Console.WriteLine("Mode attribute:     " + settings["ModeAttribute"].CurrentValue);
            Console.WriteLine("Interaction time:   " + rx.InteractionTime.ToString("u"));
            Console.WriteLine("Prescription type:  " + rx.PrescriptionType);
            Console.WriteLine("State:              " + rx.RxState);
            Console.WriteLine("Serial number:      " + rx.Equipment.SerialNumber);
            // Mode and ModeAttribute are skipped here because the header above already printed
            // them.
            foreach (DeviceRxSetting setting in settings.Values.Where(s => s.ID != "Mode" && s.ID != "ModeAttribute"))
            {
                // PadRight lines the values up in one column. An ID of 40 or more characters is
                // not cut, and its value follows straight after it.
                Console.WriteLine("  " + setting.ID.PadRight(40) + setting.CurrentValue);
            }

            Console.WriteLine();
        }

        private class Input
        {
            public int PatientId { get; set; }

            public DeviceDataSource DataSource { get; set; }

            public string ModelNumber { get; set; }

            public string SerialNumber { get; set; }

            public double TimeZoneOffset { get; set; }

            public List<SessionInput> Sessions { get; set; }

            /// <summary>
            /// JsonElement keeps each previous value's JSON kind, which PreviousPrescription uses
            /// to choose string, int or decimal.
            /// </summary>
            public Dictionary<string, JsonElement> PreviousPrescription { get; set; }
        }

        private class SessionInput
        {
            public DateTime Time { get; set; }

            public TherapyModes TherapyMode { get; set; }

            public Dictionary<string, string> Settings { get; set; }
        }
    }
}
