using System;

namespace Branelor.InstrumentBase
{
    /// <summary>
    /// Static helpers that turn unit-labelled text into integers in a fixed base unit and back.
    /// Parsers expect exactly "&lt;number&gt; &lt;unit&gt;" with one space; the number goes through
    /// Int32.Parse or Int64.Parse, so decimals, thousands separators or extra spaces throw.
    /// </summary>
    public static class Convert
    {
        #region Time Conversion
        /// <summary>
        /// time conversion macro.
        /// </summary>
        public const long s2µs = 1000000;

        /// <summary>
        /// time conversion macro.
        /// </summary>
        public const long s2ms = 1000;

        /// <summary>
        /// time conversion macro.
        /// </summary>
        public const long ms2µs = 1000;

        /// <summary>
        /// time conversion macro.
        /// </summary>
        public const double µs2s = 0.000001;

        /// <summary>
        /// time conversion macro.
        /// </summary>
        public const double µs2ms = 0.001;

        /// <summary>
        /// time conversion macro.
        /// </summary>
        public const long µs2DotNetTick = 10;
        #endregion
        #region Voltage Conversion
        /// <summary>
        /// voltage conversion macro.
        /// </summary>
        public const double µV2mV = 0.001;
        /// <summary>
        /// voltage conversion macro.
        /// </summary>
        public const double nV2V = 0.000000001;
        /// <summary>
        /// voltage conversion macro.
        /// </summary>
        public const double nV2mV = 0.000001;

        /// <summary>
        /// voltage conversion macro.
        /// </summary>
        public const double nV2µV = 0.001;

        /// <summary>
        /// voltage conversion macro.
        /// </summary>
        public const long V2nV = 1000000000;
        /// <summary>
        /// voltage conversion macro.
        /// </summary>
        public const long mV2nV = 1000000;

        /// <summary>
        /// voltage conversion macro.
        /// </summary>
        public const long mV2µV = 1000;

        /// <summary>
        /// voltage conversion macro.
        /// </summary>
        public const long µV2nV = 1000;

        #endregion
        #region Current Conversion
        /// <summary>
        /// current conversion macro.
        /// </summary>
        public const double µA2mA = 0.001;

        /// <summary>
        /// current conversion macro.
        /// </summary>
        public const double nA2A = 0.000000001;
        /// <summary>
        /// current conversion macro.
        /// </summary>
        public const double nA2mA = 0.000001;

        /// <summary>
        /// current conversion macro.
        /// </summary>
        public const double nA2µA = 0.001;

        /// <summary>
        /// current conversion macro.
        /// </summary>
        public const long A2nA = 1000000000;
        /// <summary>
        /// current conversion macro.
        /// </summary>
        public const long mA2nA = 1000000;

        /// <summary>
        /// current conversion macro.
        /// </summary>
        public const long mA2µA = 1000;

        /// <summary>
        /// current conversion macro.
        /// </summary>
        public const long µA2nA = 1000;

        #endregion

        #region Distance Conversion
        /// <summary>
        /// distance conversion macro.
        /// </summary>
        /// <param name="value">e.g. "450 µm"</param>
        /// <returns>value in µm as integer</returns>
        public static int Distance(string value)
        {
            // The -1 is never returned: every path either assigns the parsed value or throws.
            int numValue = -1;
            // Splitting on a single space means "450  µm" or "450µm" fails the length check below
            // instead of being trimmed or split apart.
            string[] parts = value.Split(' ');
            if (parts.Length != 2)
            {
                throw new ArgumentException("Convert.Distance: incorrect parameter");
            }
            // Multiplication below is unchecked int arithmetic, so a large value silently wraps;
            // for example "3000 m" becomes 3000 * 1000000, which exceeds Int32.MaxValue.
            numValue = Int32.Parse(parts[0]);
            // Unit matching is exact and case-sensitive, and "µm" must use the same micro
            // character as the code.
            if (parts[1] == "µm")
            {

            }
            else if (parts[1] == "mm")
            {
                // Base unit is µm, so 1 mm = 1000 µm.
                numValue *= 1000;
            }
            else if (parts[1] == "cm")
            {
                // 1 cm = 10000 µm.
                numValue *= 10000;
            }
            else if (parts[1] == "m")
            {
                // 1 m = 1000000 µm.
                numValue *= 1000000;
            }
            else
            {
                throw new ArgumentException("Convert.Distance: incorrect unit");
            }

            return numValue;
        }

        /// <summary>
        /// distance conversion macro.
        /// </summary>
        /// <param name="value">e.g. 450</param>
        /// <returns>distance as string e.g. "450 µm"</returns>
        public static string Distance(int value)
        {
            int numValue = value;
            string valueString = "";

            // Zero is handled first because 0 is divisible by every factor and would otherwise
            // print as "0 m".
            if (numValue == 0)
            {
                valueString = numValue.ToString() + " µm";
            }
            else if (numValue % 1000000 == 0)
            {
                numValue = numValue / 1000000;
                valueString = numValue.ToString() + " m";
            }
            else if (numValue % 10000 == 0)
            {
                numValue = numValue / 10000;
                valueString = numValue.ToString() + " cm";
            }
            else if (numValue % 1000 == 0)
            {
                numValue = numValue / 1000;
                valueString = numValue.ToString() + " mm";
            }
            else
            {
                // Anything not a whole number of mm stays in µm, e.g. 1500 prints as "1500 µm".
                valueString = numValue.ToString() + " µm";
            }

            return valueString;
        }

        #endregion

        #region Frequency Conversion
        /// <summary>
        /// frequency conversion macro.
        /// </summary>
        /// <param name="value">e.g. "10 kHz"</param>
        /// <returns>value in Hz as integer</returns>
        public static int Frequency(string value)
        {
            int numValue = -1;
            string[] parts = value.Split(' ');
            if (parts.Length != 2)
            {
                throw new ArgumentException("Convert.Frequency: incorrect parameter");
            }

            // Base unit is Hz; "10 kHz" gives 10000. Only Hz and kHz are accepted, and the int
            // multiply is unchecked.
            numValue = Int32.Parse(parts[0]);
            if (parts[1] == "Hz")
            {

            }
            else if (parts[1] == "kHz")
            {
                numValue *= 1000;
            }
            else
            {
                throw new ArgumentException("Convert.Frequency: incorrect unit");
            }  

            return numValue;
        }

        /// <summary>
        /// frequency conversion macro.
        /// </summary>
        /// <param name="value">e.g. 450</param>
        /// <returns>frequency as string e.g. "450 Hz"</returns>
        public static string Frequency(int value)
        {
            string valueString = "";

            // Negative values also land here and print in Hz.
            if (value < 1000)
            {
                valueString = value.ToString() + " Hz";
            }
            else if ((value >= 1000) && (value < 1000000))
            {
                // Only whole kHz are named in kHz; 1500 stays "1500 Hz", so the text parses back.
                valueString = (value % 1000 == 0) ? (value / 1000).ToString() + " kHz" : value.ToString() + " Hz";
            }
            else
            {
                // Values from 1000000 up have no unit here and are rejected.
                throw new ArgumentException("Convert.Frequency: incorrect value");
            }

            return valueString;
        }
        #endregion

        #region Time Conversion
        /// <summary>
        /// time conversion macro.
        /// </summary>
        /// <param name="value">time with a single unit e.g. "35 min"</param>
        /// <returns>value in µs as long</returns>
        public static long Time(string value)
        {
            int multiplier = 1;
            // A "± " prefix marks a tolerance: the prefix is removed and the result doubled, so "±
            // 5 ms" gives 10000 µs, the full width of the band.
            if (value.Contains("± "))
            {
                multiplier = 2; //MaxError * 2 als Akzeptanzkriterium: (-0,5...0,5) -> 1
                value = value.Replace("± ", "");
            }
            string[] parts = value.Split(' ');
            if (parts.Length != 2)
            {
                throw new ArgumentException("Convert.Time: incorrect parameter");
            }
            // Base unit is µs. Parsed as long so hours fit; the multiplies are unchecked.
            long numValue = Int64.Parse(parts[0]);
            if (parts[1] == "µs")
            {

            }
            else if (parts[1] == "ms")
            {
                numValue *= ms2µs;
            }
            else if (parts[1] == "s")
            {
                numValue *= s2µs;
            }
            else if (parts[1] == "min")
            {
                numValue *= 60 * s2µs;
            }
            else if (parts[1] == "h")
            {
                // s2µs is a long, so 3600000000 does not overflow int before it is multiplied in.
                numValue *= 60 * 60 * s2µs;
            }
            else
            {
                throw new ArgumentException("Convert.Time: incorrect unit");
            }
            return numValue * multiplier;
        }

        /// <summary>
        /// time conversion macro.
        /// </summary>
        /// <param name="value">time in µs e.g. 2100000000</param>
        /// <returns>a time string in the largest fitting unit e.g. "35 min"</returns>
        public static string Time(long value)
        {
            long timems = value;
            int loopCount = 0;
            // Divides by 1000 while the value stays exact; loopCount counts the steps. 0 = µs, 1 =
            // ms, 2 = s; larger units come from seconds below.
            while (timems >= 1000 && loopCount < 2)
            {
                // Stopping at the first remainder keeps the text exact: 1500000 µs prints as "1500
                // ms", not a rounded value.
                if (timems % 1000 != 0)
                {
                    break;
                }
                timems /= 1000;
                loopCount++;
            }

            string valueString = "";
            if (loopCount == 0)
            {
                valueString = timems.ToString() + " µs";
            }
            else if (loopCount == 1)
            {
                valueString = timems.ToString() + " ms";
            }
            else if (loopCount == 2)
            {
                // At whole seconds, tries minutes and then hours by dividing by 60. For 2100000000
                // µs: 2100 s, then 35, giving "35 min".
                loopCount = 0;
                // No comparison with Math.Abs here, so negative values never enter these loops and
                // stay in µs.
                while (timems >= 60 && loopCount < 2)
                {
                    if (timems % 60 != 0)
                    {
                        break;
                    }
                    timems /= 60;
                    loopCount++;
                }

                if (loopCount == 0)
                {
                    valueString = timems.ToString() + " s";
                }
                else if (loopCount == 1)
                {
                    valueString = timems.ToString() + " min";
                }
                else if (loopCount == 2)
                {
                    valueString = timems.ToString() + " h";
                }
            }
            return valueString;
        }

        /// <summary>
        /// time conversion macro.
        /// </summary>
        /// <param name="value">time in µs</param>
        /// <param name="unit">target unit</param>
        /// <returns>a time string converted to target unit</returns>
        public static string Time(long value, string unit)
        {
            string valueString = "";

            if (unit == "µs")
            {
                valueString = value.ToString() + " µs";
            }
            else if (unit == "ms")
            {
                // Integer division truncates toward zero; 1999 µs gives "1 ms".
                value /= ms2µs;
                valueString = value.ToString() + " ms";
            }
            else if (unit == "s")
            {
                value /= s2µs;
                valueString = value.ToString() + " s";
            }
            else if (unit == "min")
            {
                // 60000000 µs = 1 min. "h" is not supported in this overload and throws.
                value /= 60000000;
                valueString = value.ToString() + " min";
            }
            else
            {
                throw new ArgumentException("Convert.Time: unsupported unit");
            }

            return valueString;
        }
        #endregion

        #region Voltage Conversion
        /// <summary>
        /// voltage conversion macro.
        /// </summary>
        /// <param name="value">voltage with a single unit e.g. "45 mV"</param>
        /// <returns>value in nV as long</returns>
        public static long Voltage(string value)
        {
            int multiplier = 1;
            // Same "± " handling as Time: the parsed value is doubled to give the full tolerance
            // width.
            if (value.Contains("± "))
            {
                multiplier = 2; //MaxError * 2 als Akzeptanzkriterium: (-0.5...0.5) -> 1
                value = value.Replace("± ", "");
            }
            string[] parts = value.Split(' ');
            if (parts.Length != 2)
            {
                // This message names Time even though the method is Voltage.
                throw new ArgumentException("Convert.Time: incorrect parameter");
            }
            // Base unit is nV; "45 mV" gives 45000000.
            long numValue = Int64.Parse(parts[0]);
            if (parts[1] == "nV")
            {

            }
            else if (parts[1] == "µV")
            {
                numValue *= µV2nV;
            }
            else if (parts[1] == "mV")
            {
                numValue *= mV2nV;
            }
            else if (parts[1] == "V")
            {
                // The long operand makes this a long multiply; it is still unchecked if the parsed
                // value is very large.
                numValue *= V2nV;
            }
            else
            {
                throw new ArgumentException("Convert.Voltage: incorrect unit");
            }

            return numValue * multiplier;
        }

        /// <summary>
        /// voltage conversion macro.
        /// </summary>
        /// <param name="value">voltage in nV e.g. 45000000</param>
        /// <returns>a voltage string in the largest fitting unit e.g. "45 mV"</returns>
        public static string Voltage(long value)
        {
            long numValue = value;
            int loopCount = 0;
            // Math.Abs lets negative voltages step up through units too, e.g. -2000000 gives "-2
            // mV". At most three steps, so anything from V up ends in V; for example 5000000000000
            // prints as "5000 V".
            while (Math.Abs(numValue) >= 1000 && loopCount < 3)
            {
                // Any remainder stops the scaling, so 1500000 stays "1500 µV".
                if (numValue % 1000 != 0)
                {
                    break;
                }
                numValue /= 1000;
                loopCount++;
            }

            string valueString = "";
            if (loopCount == 0)
            {
                valueString = numValue.ToString() + " nV";
            }
            else if (loopCount == 1)
            {
                valueString = numValue.ToString() + " µV";
            }
            else if (loopCount == 2)
            {
                valueString = numValue.ToString() + " mV";
            }
            else
            {
                // Only loopCount 3 reaches here: whole volts.
                valueString = numValue.ToString() + " V";
            }

            return valueString;
        }

        /// <summary>
        /// voltage conversion macro.
        /// </summary>
        /// <param name="value">voltage in nV</param>
        /// <param name="unit">target unit</param>
        /// <returns>a voltage string converted to target unit</returns>
        public static string Voltage(long value, string unit)
        {
            long voltage = value;
            string valueString = "";

            if (unit == "nV")
            {
                valueString = voltage.ToString() + " nV";
            }
            else if (unit == "µV")
            {
                // Truncating division toward zero; precision below the target unit is dropped.
                voltage /= µV2nV;
                valueString = voltage.ToString() + " µV";
            }
            else if (unit == "mV")
            {
                voltage /= mV2nV;
                valueString = voltage.ToString() + " mV";
            }
            else if (unit == "V")
            {
                voltage /= V2nV;
                valueString = voltage.ToString() + " V";
            }
            else
            {
                throw new ArgumentException("Convert.Voltage: unsupported unit");
            }

            return valueString;
        }
        #endregion

        #region Current Conversion
        /// <summary>
        /// current conversion macro.
        /// </summary>
        /// <param name="value">current with a single unit e.g. "45 mA"</param>
        /// <returns>value in nA as long</returns>
        public static long Current(string value)
        {
            int multiplier = 1;
            // Same "± " handling as Voltage: the result is doubled.
            if (value.Contains("± "))
            {
                multiplier = 2; //MaxError * 2 als Akzeptanzkriterium: (-0.5...0.5) -> 1
                value = value.Replace("± ", "");
            }
            string[] parts = value.Split(' ');
            if (parts.Length != 2)
            {
                throw new ArgumentException("Convert.Current: incorrect parameter");
            }
            // Base unit is nA; "45 mA" gives 45000000.
            long numValue = Int64.Parse(parts[0]);
            if (parts[1] == "nA")
            {

            }
            else if (parts[1] == "µA")
            {
                numValue *= µA2nA;
            }
            else if (parts[1] == "mA")
            {
                numValue *= mA2nA;
            }
            else if (parts[1] == "A")
            {
                numValue *= A2nA;
            }
            else
            {
                throw new ArgumentException("Convert.Current: incorrect unit");
            }
            return numValue * multiplier;
        }

        /// <summary>
        /// current conversion macro.
        /// </summary>
        /// <param name="value">current in nA e.g. 45000000</param>
        /// <returns>a current string in the largest fitting unit e.g. "45 mA"</returns>
        public static string Current(long value)
        {
            long current = value;
            int loopCount = 0;
            // Same scaling as Voltage: exact steps of 1000, negatives allowed, capped at A.
            while (Math.Abs(current) >= 1000 && loopCount < 3)
            {
                if (current % 1000 != 0)
                {
                    break;
                }
                current /= 1000;
                loopCount++;
            }

            string valueString = "";
            if (loopCount == 0)
            {
                valueString = current.ToString() + " nA";
            }
            else if (loopCount == 1)
            {
                valueString = current.ToString() + " µA";
            }
            else if (loopCount == 2)
            {
                valueString = current.ToString() + " mA";
            }
            else
            {
                valueString = current.ToString() + " A";
            }

            return valueString;
        }

        /// <summary>
        /// current conversion macro.
        /// </summary>
        /// <param name="value">current in nA</param>
        /// <param name="unit">target unit</param>
        /// <returns>a current string converted to target unit</returns>
        public static string Current(long value, string unit)
        {
            long current = value;
            string valueString = "";

            if (unit == "nA")
            {
                valueString = current.ToString() + " nA";
            }
            else if (unit == "µA")
            {
                // Truncating division toward zero; sub-unit precision is dropped.
                current /= µA2nA;
                valueString = current.ToString() + " µA";
            }
            else if (unit == "mA")
            {
                current /= mA2nA;
                valueString = current.ToString() + " mA";
            }
            else if (unit == "A")
            {
                current /= A2nA;
                valueString = current.ToString() + " A";
            }
            else
            {
                throw new ArgumentException("Convert.Current: unsupported unit");
            }

            return valueString;
        }
        #endregion

        #region Dose Conversion
        /// <summary>
        /// dose conversion macro.
        /// </summary>
        /// <param name="value">e.g. "345 pM"</param>
        /// <returns>value in pM as long</returns>
        public static long Dose(string value)
        {
            // No "± " handling here, unlike Time, Voltage and Current.
            string[] parts = value.Split(' ');
            if (parts.Length != 2)
            {
                throw new ArgumentException("Convert.Dose: incorrect parameter");
            }
            // Base unit is pM; "123 nM" gives 123000.
            long numValue = Int64.Parse(parts[0]);
            if (parts[1] == "pM")
            {

            }
            else if (parts[1] == "nM")
            {
                numValue *= 1000;
            }
            else if (parts[1] == "µM")
            {
                numValue *= 1000000;
            }
            else if (parts[1] == "mM")
            {
                numValue *= 1000000000;
            }
            else
            {
                throw new ArgumentException("Convert.Dose: incorrect unit");
            }

            return numValue;
        }

        /// <summary>
        /// dose conversion macro.
        /// </summary>
        /// <param name="value">dose in pM e.g. 123000</param>
        /// <returns>a dose string in the largest fitting unit e.g. "123 nM"</returns>
        public static string Dose(long value)
        {
            long concentration = value;
            int loopCount = 0;
            // At most three steps of 1000, so the largest unit is mM; 5000000000000 pM prints as
            // "5000 mM".
            while (Math.Abs(concentration) >= 1000 && loopCount < 3) 
            {
                if (concentration % 1000 != 0)
                {
                    break;
                }
                concentration /= 1000;
                loopCount++;
            }

            string valueString = "";
            if (loopCount == 0)
            {
                valueString = concentration.ToString() + " pM";
            }
            else if (loopCount == 1)
            {
                valueString = concentration.ToString() + " nM";
            }
            else if (loopCount == 2)
            {
                valueString = concentration.ToString() + " µM";
            }
            else if (loopCount == 3)
            {
                // With at most three steps this branch always matches whenever the others don't,
                // so the string is never empty.
                valueString = concentration.ToString() + " mM";
            }

            return valueString;
        }
        #endregion

        #region Temperature Conversion
        /// <summary>
        /// temperature conversion macro.
        /// </summary>
        /// <param name="value">e.g. "35 °C"</param>
        /// <returns>a temperature value as integer</returns>
        public static int Temperature(string value)
        {
            int multiplier = 1;
            if (value.Contains("± "))
            {
                multiplier = 2; //MaxError * 2 als Akzeptanzkriterium: (-0.5...0.5) -> 1
                value = value.Replace("± ", "");
            }

            string[] parts = value.Split(' ');
            if (parts.Length != 2)
            {
                throw new ArgumentException("Convert.Temperature: incorrect parameter");
            }
            // The unit text is not checked, so any second token such as "35 °F" is accepted and
            // only the number is used; no scaling is applied.
            int temp = Int32.Parse(parts[0]);
            return temp * multiplier;
        }
        /// <summary>
        /// temperature conversion macro.
        /// </summary>
        /// <param name="value">temperature e.g. 35</param>
        /// <returns>a temperature string in °C e.g. "35 °C"</returns>
        public static string Temperature(int value)
        {
            long temp = value;
            // The number is divided by 1000 while it stays exact, yet the label is always °C.
            // Parsing and formatting therefore round-trip only below 1000; for example 35000
            // prints as "35 °C".
            for (int loopCount = 0; Math.Abs(temp) >= 1000 && loopCount < 3; loopCount++)
            {
                if (temp % 1000 != 0)
                {
                    break;
                }
                temp /= 1000;
            }

            return temp.ToString() + " °C";
        }
        #endregion
    }
}
