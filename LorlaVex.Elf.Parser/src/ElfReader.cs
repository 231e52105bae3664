using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using LorlaVex.Elf.DataModel;

namespace LorlaVex.Elf.Parser
{
    /// <summary>
    /// Reads a 32-bit ELF file of either byte order into the ELF XML document: sections, the
    /// symbol table and, through DwarfReaderV2, the compilation units of the .debug_* sections.
    /// </summary>
    public class ElfReader
    {
        /// <summary>
        /// Field order and Pack = 1 follow the on-disk layout. e_ident is left out because Parse
        /// reads those 16 bytes first. The struct is 36 bytes, covering offsets 16 to 51.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Elf32_Ehdr
        {
            public UInt16 e_type;
            public UInt16 e_machine;
            public UInt32 e_version;
            public UInt32 e_entry;
            public UInt32 e_phoff;
            public UInt32 e_shoff;
            public UInt32 e_flags;
            public UInt16 e_ehsize;
            public UInt16 e_phentsize;
            public UInt16 e_phnum;
            public UInt16 e_shentsize;
            public UInt16 e_shnum;
            public UInt16 e_shstrndx;
        }

        /// <summary>
        /// 16 bytes on disk: three 4-byte fields, two bytes, then a 2-byte section index.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Elf32_Sym
        {
            public UInt32 st_name;
            public UInt32 st_value;
            public UInt32 st_size;
            public byte st_info;
            public byte st_other;
            public UInt16 st_shndx;
        }

        private const int EI_NIDENT = 16;
        private const byte ELFCLASS32 = 1;
        private const byte ELFDATA2MSB = 2;
        private const uint SHT_SYMTAB = 2;
        private const uint SHT_NOBITS = 8;
        private const int STB_GLOBAL = 1;
        private const int STB_WEAK = 2;

        private bool includeSectionBinary = false;

        /// <summary>
        /// When set, each section's bytes are written into the document (sections without file
        /// data excepted).
        /// </summary>
        public bool IncludeSectionBinary
        {
            get { return includeSectionBinary; }
            set { includeSectionBinary = value; }
        }

        /// <summary>
        /// Reads the ELF file at path. onlyDefinedCuVars leaves out variables that are only
        /// declared in a compilation unit.
        /// </summary>
        public Document Parse(string path, bool onlyDefinedCuVars)
        {
            using (BinaryReader binaryReader = new BinaryReader(File.OpenRead(path)))
            {
                byte[] ident = binaryReader.ReadBytes(EI_NIDENT);
                // ReadBytes returns fewer bytes at end of file, so a file shorter than 16 bytes
                // fails the length test instead of throwing.
                if (ident.Length < EI_NIDENT || ident[0] != 0x7f || ident[1] != 'E' || ident[2] != 'L' || ident[3] != 'F')
                {
                    throw new ApplicationException(String.Format("{0} is not an ELF file", path));
                }
                if (ident[4] != ELFCLASS32)
                {
                    throw new ApplicationException(String.Format("{0} is not a 32-bit ELF file", path));
                }
                // Any byte other than 2 is read as little-endian.
                bool isBigEndian = ident[5] == ELFDATA2MSB;

                Document document = new Document();
                document.IsBigEndianTarget = isBigEndian;

                // Relies on the stream sitting at offset 16, right after e_ident.
                Elf32_Ehdr header = Utilities.ReadStruct<Elf32_Ehdr>(binaryReader, isBigEndian);

                // Section headers, then their names from the section name string table
                Elf32_Shdr[] sectionHeaders = new Elf32_Shdr[header.e_shnum];
                for (int index = 0; index < header.e_shnum; index++)
                {
                    // Steps by e_shentsize, not by the struct's size, so entries larger than the
                    // struct still line up. The long cast keeps the sum from wrapping. For
                    // example, e_shoff 0x1000, entsize 40 and index 3 seek to 0x1078.
                    binaryReader.BaseStream.Seek(header.e_shoff + (long)index * header.e_shentsize, SeekOrigin.Begin);
                    sectionHeaders[index] = Utilities.ReadStruct<Elf32_Shdr>(binaryReader, isBigEndian);
                }

                string[] sectionNames = new string[header.e_shnum];
                Dictionary<String, Elf32_Shdr> sectionHeaderLookup = new Dictionary<String, Elf32_Shdr>();
                List<Section> sections = new List<Section>();
                for (int index = 0; index < header.e_shnum; index++)
                {
                    sectionNames[index] = String.Empty;
                    // With e_shstrndx out of range, every section name stays empty.
                    if (header.e_shstrndx < header.e_shnum)
                    {
                        // A name sits at the name table's file offset plus sh_name.
                        sectionNames[index] = ReadStringAt(binaryReader, sectionHeaders[header.e_shstrndx].sh_offset + sectionHeaders[index].sh_name);
                    }
                    if (index == 0)
                    {
                        // The first header is the reserved null section
                        continue;
                    }
                    // On duplicate names, the first section wins in the lookup, but every section
                    // still appears in the list.
                    if (!sectionHeaderLookup.ContainsKey(sectionNames[index]))
                    {
                        sectionHeaderLookup.Add(sectionNames[index], sectionHeaders[index]);
                    }

                    Section section = new Section();
                    section.Name = sectionNames[index];
                    section.Type = SectionType(sectionHeaders[index].sh_type);
                    section.Address = sectionHeaders[index].sh_addr;
                    section.Size = sectionHeaders[index].sh_size;
                    // NOBITS sections have no bytes in the file, so there is nothing to read for
                    // them.
                    if (includeSectionBinary && sectionHeaders[index].sh_type != SHT_NOBITS)
                    {
                        binaryReader.BaseStream.Seek(sectionHeaders[index].sh_offset, SeekOrigin.Begin);
                        // ReadBytes returns fewer bytes if the section runs past end of file.
                        section.Contents = binaryReader.ReadBytes((int)sectionHeaders[index].sh_size);
                    }
                    sections.Add(section);
                }
                document.Sections = sections.ToArray();

                // Symbol table: global and weak symbols go to the global list, the others to the
                // non-global list
                List<Symbol> nonGlobalSymbols = new List<Symbol>();
                for (int index = 0; index < header.e_shnum; index++)
                {
                    Elf32_Shdr symbolTable = sectionHeaders[index];
                    // A zero entry size would divide by zero below. The link must name a valid
                    // string table header. Only SHT_SYMTAB is read, not the dynamic symbol table.
                    if (symbolTable.sh_type != SHT_SYMTAB || symbolTable.sh_entsize == 0 || symbolTable.sh_link >= header.e_shnum)
                    {
                        continue;
                    }

                    Elf32_Shdr stringTable = sectionHeaders[symbolTable.sh_link];
                    // Entry 0 is the reserved null symbol. sh_size 160 with entsize 16 gives 10
                    // entries, of which 1 to 9 are read.
                    for (uint entry = 1; entry < symbolTable.sh_size / symbolTable.sh_entsize; entry++)
                    {
                        binaryReader.BaseStream.Seek(symbolTable.sh_offset + (long)entry * symbolTable.sh_entsize, SeekOrigin.Begin);
                        Elf32_Sym elfSymbol = Utilities.ReadStruct<Elf32_Sym>(binaryReader, isBigEndian);
                        string name = ReadStringAt(binaryReader, stringTable.sh_offset + elfSymbol.st_name);
                        if (String.IsNullOrEmpty(name))
                        {
                            continue;
                        }

                        Symbol symbol = new Symbol();
                        symbol.Name = name;
                        symbol.Address = elfSymbol.st_value;
                        symbol.Size = elfSymbol.st_size;
                        // Index 0 (undefined) and any index not below e_shnum leave Section unset.
                        if (elfSymbol.st_shndx > 0 && elfSymbol.st_shndx < header.e_shnum)
                        {
                            symbol.Section = sectionNames[elfSymbol.st_shndx];
                        }

                        // The binding sits in the high nibble: st_info 0x12 is binding 1 (global),
                        // type 2.
                        int binding = elfSymbol.st_info >> 4;
                        // The first global or weak symbol with a given name wins. Later ones of
                        // that name, even global ones, go to the non-global list.
                        if ((binding == STB_GLOBAL || binding == STB_WEAK) && !document.GlobalSymbolDictionary.ContainsKey(name))
                        {
                            document.GlobalSymbolDictionary.Add(name, symbol);
                        }
                        else
                        {
                            nonGlobalSymbols.Add(symbol);
                        }
                    }
                }
                // With no non-global symbols, NonGlobalSymbols is never assigned.
                if (nonGlobalSymbols.Count > 0)
                {
                    document.NonGlobalSymbols = nonGlobalSymbols.ToArray();
                }

                // Debug information
                if (sectionHeaderLookup.ContainsKey(".debug_info") && sectionHeaderLookup.ContainsKey(".debug_abbrev"))
                {
                    DwarfReaderV2 dwarfReader = new DwarfReaderV2(isBigEndian, onlyDefinedCuVars);
                    document.CompilationUnits = dwarfReader.Parse(binaryReader, sectionHeaderLookup);
                }

                return document;
            }
        }

        /// <summary>
        /// Leaves the stream just past the string, so every caller seeks before its next read.
        /// </summary>
        private static string ReadStringAt(BinaryReader binaryReader, long offset)
        {
            binaryReader.BaseStream.Seek(offset, SeekOrigin.Begin);
            return Utilities.ReadString(binaryReader);
        }

        private static Section.EType SectionType(UInt32 type)
        {
            switch (type)
            {
                case 0: return Section.EType.NULL;
                case 1: return Section.EType.PROGBITS;
                case 2: return Section.EType.SYMTAB;
                case 3: return Section.EType.STRTAB;
                case 4: return Section.EType.RELA;
                case 5: return Section.EType.HASH;
                case 6: return Section.EType.DYNAMIC;
                case 7: return Section.EType.NOTE;
                case 8: return Section.EType.NOBITS;
                case 9: return Section.EType.REL;
                case 10: return Section.EType.SHLIB;
                case 11: return Section.EType.DYNSYM;
                case 14: return Section.EType.INIT_ARRAY;
                case 15: return Section.EType.FINI_ARRAY;
                case 16: return Section.EType.PREINIT_ARRAY;
            }
            // The higher bounds are tested first, since each range contains the ones above it. For
            // example, 0x70000003 is PROC and 0x60000010 is OS.
            if (type >= 0x80000000)
            {
                return Section.EType.USER;
            }
            if (type >= 0x70000000)
            {
                return Section.EType.PROC;
            }
            if (type >= 0x60000000)
            {
                return Section.EType.OS;
            }
            // Types the model has no name for (e.g. groups) are written as NULL
            return Section.EType.NULL;
        }
    }
}
