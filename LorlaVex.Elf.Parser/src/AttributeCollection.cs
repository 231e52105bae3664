/*
 * Holds the attribute entries of one debug information entry and looks them up by attribute code
 * with a linear scan, so callers can test ContainsAttribute before calling AttributeEntry, which
 * throws when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace LorlaVex.Elf.Parser
{
    /// <summary>
    /// Encapsulates a list of attributes that correspond to one 
    /// encoded DebugInformationEntry
    /// </summary>
    public class AttributeCollection
    {
        public List<AttributeEntry> Attributes = new List<AttributeEntry>();

        /// <summary>
        /// Returns the first matching entry in list order, so a later duplicate code is never
        /// returned.
        /// </summary>
        public AttributeEntry AttributeEntry( Attribute attribute)
        {
            foreach (AttributeEntry e in this.Attributes)
            {
                // The enum value is narrowed to 16 bits before it is compared with the stored uint
                // code.
                if (e.Attribute == (ushort)attribute)
                    return e;
            }

            throw new ApplicationException(string.Format("Attribute Entry {0} not found", attribute));
        }


        public bool ContainsAttribute(Attribute attribute)
        {
            foreach (AttributeEntry e in this.Attributes)
            {
                if (e.Attribute == (ushort)attribute)
                    return true;
            }

            return false;
        }

    }
}
