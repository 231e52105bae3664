/*
 * Reads a whole string-table section into memory, keying each string by its byte offset from the
 * section start. Section headers use these offsets as name indices.
 */
namespace Obtanix.ObjectFile.ELF
{
    internal class ElfStringTable
    {
        readonly System.Collections.Generic.Dictionary<uint, string> _strings = new System.Collections.Generic.Dictionary<uint, string>();
        public ElfStringTable(ObjectFileStream inStream, ElfSectionHeader stringTableHeader)
        {
            inStream.Seek(stringTableHeader.SectionBeginOffset);
            uint tableEndOffset = stringTableHeader.SectionEndOffset;
            uint offset;
            while (inStream.Stream.Position < tableEndOffset)
            {
                offset = (uint)inStream.Stream.Position - stringTableHeader.SectionBeginOffset;
                string text = inStream.ReadString();
                _strings.Add(offset, text);
            }
        }
        /// <summary>
        /// Only offsets where a string begins are keys; any other index makes the Dictionary
        /// indexer throw KeyNotFoundException.
        /// </summary>
        public string StringAt(uint index)
        {
            return _strings[index];
        }

    }
}
