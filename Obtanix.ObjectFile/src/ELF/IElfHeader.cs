/*
 * Contract that gives the value at an address as a string, read according to a DWARF data type.
 */
using Obtanix.ObjectFile.ELF.Dwarf.Compilation;

namespace Obtanix.ObjectFile.ELF {
    internal interface IElfHeader {
        
        string ValueAt(uint address, Dwarf.DataType dataType);

    }
}
