using System;
using System.Runtime.InteropServices;

namespace LorlaVex.Elf.Parser
{
    /// <summary>
    /// ELF32 section header, laid out as in the file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Elf32_Shdr
    {
        public UInt32 sh_name;
        public UInt32 sh_type;
        public UInt32 sh_flags;
        public UInt32 sh_addr;
        public UInt32 sh_offset;
        public UInt32 sh_size;
        public UInt32 sh_link;
        public UInt32 sh_info;
        public UInt32 sh_addralign;
        public UInt32 sh_entsize;
    }
}
