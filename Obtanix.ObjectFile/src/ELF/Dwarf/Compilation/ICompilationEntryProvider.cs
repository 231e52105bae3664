/*
 * Contract for reading DWARF compilation entries from an object file stream at a given compilation
 * offset.
 */
using Obtanix.ObjectFile.ELF.Dwarf;

namespace Obtanix.ObjectFile.ELF.Dwarf.Compilation {
    internal interface ICompilationEntryProvider {
        CompilationEntry CreateCompilationEntry(ObjectFileStream inStream, long compilationOffset, LEB128Value abbrevCode, StringSectionHeader stringHeader);
        /// <summary>
        /// Unlike the single-entry method, this takes no abbreviation code.
        /// </summary>
        CompilationEntry[] CreateChildren(ObjectFileStream inStream, long compilationOffset, StringSectionHeader stringHeader);
    }
}
