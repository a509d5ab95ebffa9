/*
 * Holds a named EPC filter value limited to three bits, along with a three-character binary form
 * and a shared default of 0.
 */
using System;

namespace QuabeVik.Core
{
    public class EpcGlobalFilterDefinition
    {
        private static EpcGlobalFilterDefinition defaultValue = new EpcGlobalFilterDefinition("Default", 0);

        public string Description { get; }
        public int Value { get; }
        /// <summary>
        /// Pads to three characters, e.g. 5 gives "101" and 1 gives "001".
        /// </summary>
        public string BinaryValue => Convert.ToString(this.Value, 2).PadLeft(3, '0');

        public EpcGlobalFilterDefinition(string description, int value)
        {
            this.Description = description;
            // Masks to the low three bits, so 9 is stored as 1.
            this.Value = value & 0x07;
        }

        public override string ToString()
        {
            return "> " + this.Description;
        }

        public static EpcGlobalFilterDefinition Default()
        {
            return defaultValue;
        }
    }
}
