/*
 * Contract for a DWARF type entry that reports variables and strings to a parser listener, builds
 * descriptors and exposes its size in bytes.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation {
    internal interface ITypeCompilationEntry {
        void BuildVariable(string name, uint address, IObjectFileParserListener listener, IElfHeader elfHeader);
        IDataTypeDescriptor BuildDataTypeDescriptor();
        EventStatusDescriptor BuildEventStatusDescriptor();
        /// <summary>
        /// Takes one address per character rather than a single address.
        /// </summary>
        void BuildString(string name, uint[] charAddresses, IObjectFileParserListener listener, IElfHeader elfHeader);
        int SizeInBytes {
            get;
        }
    }
}
