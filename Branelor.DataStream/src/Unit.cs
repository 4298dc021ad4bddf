/*
 * Holds a unit as a quantity and a power of ten, and ToString joins the SI prefix for that power
 * with the symbol of the quantity.
 */
using System;

namespace Branelor.DataStream
{
    /// <summary>
    /// A physical unit: a quantity and a power of ten, e.g. µV is (enVolt, -6).
    /// </summary>
    public class Unit
    {
        public enUnit Type { get; set; }

        public int Exponent { get; set; }

        public Unit()
        {
            Type = enUnit.enNone;
            Exponent = 0;
        }

        /// <summary>
        /// Copies both fields into a new instance, so InfoBaseAnalog.Copy gives each copy its own
        /// Unit, and a change to the copy leaves the source alone.
        /// </summary>
        public Unit(Unit source)
        {
            Type = source.Type;
            Exponent = source.Exponent;
        }

        public Unit(enUnit type, int exponent)
        {
            Type = type;
            Exponent = exponent;
        }

        /// <summary>
        /// The unit symbol with its SI prefix, e.g. "µV".
        /// </summary>
        public override string ToString()
        {
            string prefix;
            switch (Exponent)
            {
                case -15: prefix = "f"; break;
                case -12: prefix = "p"; break;
                case -9: prefix = "n"; break;
                case -6: prefix = "µ"; break;
                case -3: prefix = "m"; break;
                case 0: prefix = ""; break;
                case 3: prefix = "k"; break;
                case 6: prefix = "M"; break;
                // An exponent with no listed prefix is written as a power of ten and a space, so
                // (enVolt, 2) gives "1e2 V".
                default: prefix = "1e" + Exponent + " "; break;
            }
            switch (Type)
            {
                case enUnit.enVolt: return prefix + "V";
                case enUnit.enAmpere: return prefix + "A";
                case enUnit.enCelsius: return prefix + "°C";
                case enUnit.enSecond: return prefix + "s";
                // Other types, enNone among them, give only the prefix, so a default Unit prints
                // as an empty string.
                default: return prefix;
            }
        }
    }
}
