using System.Collections.Generic;

namespace LorlaVex.Elf.Parser
{
    /// <summary>
    /// A debug information entry describes a type or variable
    /// </summary>
    public class DebugInformationEntry
    {
        public uint Tag;
        public uint TagPosition; // Location in the memory stream

        /// <summary>
        /// Both this and Children stay null until the parser assigns them.
        /// </summary>
        public AttributeCollection Attributes;
        public List<DebugInformationEntry> Children;
    }
}
