/*
 * Turns a prescription held as a dictionary of text settings into typed values: nullable decimals,
 * ints and bools, plus a few codes derived from the text. Each property reads its key through
 * GetValue at the moment it is called and parses it with ParseInt, ParseDecimal or ParseBool, so
 * nothing is cached and a missing or unparseable entry becomes null. Several properties combine
 * keys: the ramp values depend on "Ramp Time", the humidifier values on "Humidification Status",
 * and the mode flags on the comma-separated "Therapy Mode Variant" list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Encore.BL.PrescriptionConversion.Helpers
{
    // Nirvana UDF has various settings in the UDF as text;
    //  this class accepts a dictionary from that format and returns the nullable
    //  int and boolean equivalents.  This is also an attempt to drive more readability.
    internal class NirvanaRxHelper
    {
        /// <summary>
        /// The dictionary given to the constructor is kept by reference and read on every property
        /// access; key matching follows whatever comparer that dictionary was built with.
        /// </summary>
        private Dictionary<string, string> UdfPrescription { get; set; }

        public NirvanaRxHelper(Dictionary<string, string> udfPrescription)
        {
            UdfPrescription = udfPrescription;
        }

        public bool IsModeVariant(string expectedVariant)
        {
            // A missing "Therapy Mode Variant" gives an empty array, so every variant check is
            // false. Tokens are not trimmed, so with "GPAP, Opti-Start" the second token is "
            // Opti-Start" and does not match "Opti-Start".
            string[] modeVariants = (ModeVariant != null) ? ModeVariant.Split(',') : new string[0];
            if (modeVariants.Any(variant => string.Equals(variant, expectedVariant, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }
            return false;
        }

        public string ModeVariant
        {
            get
            {
                return GetValue("Therapy Mode Variant");
            }
        }

        public bool IsAutoTrial
        {
            get
            {
                return IsModeVariant("Auto-Trial");
            }
        }

        public int? AutoTrialDuration
        {
            get {
                return ParseInt(GetValue("AutoTrialDuration"));
            }
        }

        public decimal? AutoTrialMinPressure
        {
            get {
                return ParseDecimal(GetValue("AutoTrialMinSetting"));
            }
        }

        public decimal? AutoTrialMaxPressure
        {
            get {
                return ParseDecimal(GetValue("AutoTrialMaxSetting"));
            }
        }
        public decimal? CPAP
        {
            get {
                return ParseDecimal(GetValue("CPAPSetting"));
            }
        }

        public decimal? CPAPCheck
        {
            get {
                return ParseDecimal(GetValue("BaselineCPAPCheckSetting"));
            }
        }
        public decimal? IPAP
        {
            get {
                return ParseDecimal(GetValue("IPAPSetting"));
            }
        }
        public decimal? EPAP
        {
            get {
                return ParseDecimal(GetValue("EPAPSetting"));
            }
        }
        public decimal? MinPressure
        {
            get {
                return ParseDecimal(GetValue("Minimum_Pressure"));
            }
        }
        public decimal? MaxPressure
        {
            get {
                return ParseDecimal(GetValue("Maximum_Pressure"));
            }
        }
        public decimal? MaxIPAP
        {
            get {
                return ParseDecimal(GetValue("MaxIPAPSetting"));
            }
        }
        public decimal? MinEPAP
        {
            get {
                return ParseDecimal(GetValue("MinEPAPSetting"));
            }
        }
        public decimal? MaxPressureSupport
        {
            get {
                return ParseDecimal(GetValue("MaxPressureSupportSetting"));
            }
        }
        public decimal? MinPressureSupport
        {
            get {
                return ParseDecimal(GetValue("MinPressureSupportSetting"));
            }
        }
        public bool? AutoOnEnabled
        {
            get {
                // Only the exact, case-sensitive texts "Enable" and "Disable" map to true and
                // false; any other text or a missing key gives null.
                switch (GetValue("Auto On")) {
                    case "Disable":
                        return false;
                    case "Enable":
                        return true;
                }
                return null;
            }
        }
        public bool? AutoOffEnabled
        {
            get {
                switch (GetValue("Auto Off")) {
                    case "Disable":
                        return false;
                    case "Enable":
                        return true;
                }
                return null;
            }
        }
        public bool? ViewOptionalScreen
        {
            get {
                return ParseBool(GetValue("Allow User To View Optional Screens"));
            }
        }

        public bool? ComfortFeatureLocked
        {
            get
            {
                return ParseBool(GetValue("Comfort Feature Locked"));
            }
        }

        public int? ComfortFeatureSetting
        {
            get {
                int? value = ParseInt(GetValue("Comfort Setting"));

                // A lifted comparison with null is false, so a missing or unparseable "Comfort
                // Setting" gives null, and so do 0 and negative values. For example "3" gives 3,
                // while "0" gives null.
                return (value > 0) ? value : null;
            }

        }
        public bool GPAPEnabled
        {
            get {
                // True when either token appears in the mode variant list, so "EZAutoStart" alone
                // also counts as enabled.
                return IsModeVariant("GPAP") || IsModeVariant("EZAutoStart");
            }
        }
        public bool GPAPActive
        {
            get {
                string gPAPSetting = GetValue("GPAP");
                // The comparison ignores case, and a missing "GPAP" key compares as null and gives
                // false.
                return string.Equals(gPAPSetting, "Active", StringComparison.OrdinalIgnoreCase);
            }
        }
        public bool OptiStartEnabled
        {
            get {
                return IsModeVariant("Opti-Start");
            }
        }
        public int? RampType
        {
            get
            {
                return rampType();
            }
        }

        public int RampTime
        {
            get
            {
                // Collapses both a missing or unparseable "Ramp Time" and "Disabled" to 0, so
                // callers cannot tell these cases apart here.
                return rampTime() ?? 0;
            }
        }

        public decimal? RampStartPressure
        {
            get
            {
                // A start pressure is reported only while the ramp time is positive; a "Disabled",
                // zero or unreadable ramp time gives null even when "Ramp Start Pressure" is
                // present.
                int? finalRampTime = rampTime();
                if (finalRampTime != null && finalRampTime > 0)
                {
                    decimal? initialRampPressure = ParseDecimal(GetValue("Ramp Start Pressure"));
                    if (initialRampPressure != null)
                    {
                        // Formatting with "f1" in the invariant culture and parsing again rounds
                        // to one decimal place. For example, 5.37 becomes "5.4" and then 5.4.
                        return ParseDecimal(initialRampPressure.Value.ToString("f1", System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                return null;
            }
        }
        public int? HumidificationMode {
            get {
                var humidificationStatus = humidificationMode();
                if (humidificationStatus != null)
                {
                    // Only "SystemOne" (0) and "Classic" (1) have codes; any other status,
                    // including "HeatedTube", gives null.
                    switch (humidificationStatus)
                    {
                        case "SystemOne":
                            return 0;
                        case "Classic":
                            return 1;
                    }
                }
                return null;
            }
        }
        public int? TubingType
        {
            get {
                return tubingType();
            }
        }
        public bool? TubingTypeLock
        {
            get {
                return ParseBool(GetValue("Lock Tube Type"));
            }
        }
        public int? TubeTemp
        {
            get {
                return ParseInt(GetValue("HeatedTubeSetting"));
            }
        }
        public int? Humidifier
        {

            get {
                var humidificationStatus = humidificationMode();
                if (humidificationStatus != null)
                {
                    // Which key holds the level depends on the status: "Classic" and "SystemOne"
                    // read "Humidifier Setting", "HeatedTube" reads "Humidity Level Setting", and
                    // any other status gives null.
                    switch (humidificationStatus)
                    {
                        case "Classic":
                        case "SystemOne":
                            return ParseInt(GetValue("Humidifier Setting"));
                        case "HeatedTube":
                            return ParseInt(GetValue("Humidity Level Setting"));
                    }
                }
                return null;
            }
        }
        public int? MaskResistance {
            get {
                return ParseInt(GetValue("Mask Resistance Setting"));
            }
        }
        public bool? MaskResistanceLock {
            get {
                return ParseBool(GetValue("Lock Mask Resistance"));
            }
        }

        #region Private Methods
        /// <summary>
        /// NumberStyles.Integer permits surrounding white space and a leading sign but no decimal
        /// point, so "12.0" fails to parse and gives null; null or overflowing input also gives
        /// null.
        /// </summary>
        private int? ParseInt(string intString)
        {
            int temp;
            if (int.TryParse(intString, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out temp))
            {
                return temp;
            }
            return null;
        }

        /// <summary>
        /// The invariant culture fixes the decimal separator as ".", whatever the machine's locale;
        /// null or unparseable text gives null.
        /// </summary>
        private decimal? ParseDecimal(string decimalString)
        {
            decimal temp;
            if (decimal.TryParse(decimalString, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out temp))
            {
                return temp;
            }
            return null;
        }

        /// <summary>
        /// bool.TryParse accepts "true" and "false" in any letter case, so a value such as "1" or
        /// "Yes" gives null.
        /// </summary>
        private bool? ParseBool(string flagString) {
            bool temp;
            if (bool.TryParse(flagString, out temp)) {
                return temp;
            }
            return null;
        }

        /// <summary>
        /// Returns null for a missing key, which every parser and switch in this class treats as
        /// "not set".
        /// </summary>
        private string GetValue(string key)
        {
            string value;
            if (UdfPrescription.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Returns -2 when the ramp is off (ramp time "Disabled", 0 or negative), 1 for "Auto Ramp"
        /// and 0 for "Fixed Ramp" when the ramp time is positive, and null when the ramp time is
        /// missing or unreadable or the ramp type text is not recognised.
        /// </summary>
        private int? rampType()
        {
            int? finalRampTime = rampTime();
            if (finalRampTime != null)
            {
                if (finalRampTime > 0)
                {
                    string rampType = GetValue("RampType");
                    switch (rampType)
                    {
                        case "Auto Ramp":
                            return 1;
                        case "Fixed Ramp":
                            return 0;
                    }
                }
                else
                {
                    return -2;
                }
            }
            return null;
        }
        private int? rampTime()
        {
            string rampTimeString = GetValue("Ramp Time");
            // "Disabled" in any case becomes 0. Any other text is parsed, so a missing key gives
            // null rather than 0.
            if (!string.Equals(rampTimeString, "Disabled", StringComparison.OrdinalIgnoreCase))
            {
                return ParseInt(rampTimeString);
            }
            return 0;
        }
        private string humidificationMode()
        {
            return GetValue("Humidification Status");
        }
        private int? tubingType()
        {
            // "Tube Type Setting Rev1" takes priority, and "Tube Type Setting" is read only when
            // the Rev1 entry is missing or empty. The texts map to diameters in millimetres,
            // except "15mm HT", which maps to 16 so that it stays distinct from the plain 15 mm
            // tube.
            string tubingType = GetValue("Tube Type Setting Rev1");
            if (string.IsNullOrEmpty(tubingType))
            {
                tubingType = GetValue("Tube Type Setting");
            }
            switch (tubingType)
            {
                case "12mm":
                    return 12;
                case "15mm":
                    return 15;
                case "22mm":
                    return 22;
                case "15mm HT":
                    return 16;
            }
            return null;
        }
        #endregion
    }
}
