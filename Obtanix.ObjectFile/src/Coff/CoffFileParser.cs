/*
 * Parses a COFF object file and feeds its symbols to a listener. Parse reads the header, string
 * table and section headers, then walks the symbol table. ExtractEntry decodes each entry and its
 * auxiliary entries, qualifies names and reads initial values through a second stream. Every entry
 * then goes to all seven builders, which share state through the references given in
 * InitializeBuilders.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Collections;

namespace Obtanix.ObjectFile.Coff
{
    public class CoffFileParser
    {
        public CoffFileParser(string coffFileName, IObjectFileParserListener coffFileParserListener)
        {
            InitBlock();
            _fileName = coffFileName;
            _coffFileParserListener = coffFileParserListener;
        }
        
        public void  Parse()
        {
            _file = File.OpenRead(_fileName);
            try
            {
                _header = new CoffFileHeader(new CoffFileInputStream(_file));
                _stringTable = new StringTable(_file, _header.StringTableOffset());
                // The first header is read only to move past it. Headers 2 onward are kept, keyed
                // by their 1-based number, and only when they hold initialized data.
                SectionHeader sectionHeader = ExtractSection(_header, new CoffFileInputStream(_file));
                for (int i = 2; i <= _header.SectionHeaderCount(); i++)
                {
                    sectionHeader = ExtractSection(_header, new CoffFileInputStream(_file));
                    if (sectionHeader.HasInitializedData())
                        _sectionHeaders.Add(i, sectionHeader);
                }
                // A separate stream lets ExtractInitialValues seek to section data without moving
                // _file, which stays in the symbol table.
                _initializationDataInputStream = new CoffFileInputStream(File.OpenRead(_fileName));
            }
            catch (IOException ioe)
            {
                _file.Close();
                throw ioe;
            }

            // Builders need _header, so they are created only after it has been read.
            InitializeBuilders();
            _file.Seek(_header.SymbolTableOffset(), SeekOrigin.Begin);
            _symbolTableInputStream = new SymbolTableEntryInputStream(new CoffFileInputStream(_file), _header.SymbolTableEntryCount());
            while (!_symbolTableInputStream.EndOfSymbolTable())
            {
                SymbolTableEntry entry = ExtractEntry();
                for (int i = 0; i < _builders.Length; ++i)
                {
                    _builders[i].Build(entry, _coffFileParserListener);
                }
            }
        }
        
        /// <summary>
        /// Requires Parse to have run, since _file is opened only there.
        /// </summary>
        public void Close()
        {
            _file.Close();
            _file = null;
            // Also called after a Parse that failed before the second stream was opened.
            if (_initializationDataInputStream != null)
                _initializationDataInputStream.Close();
        }

        private SymbolTableEntry ExtractEntry()
        {
            byte[] symbolTableEntry = _symbolTableInputStream.GetNextEntry();
            string name = ExtractName(symbolTableEntry);
            // Entry layout: eight name bytes, a 32-bit value at 8, a 16-bit section number at 12,
            // a 16-bit type at 14, the storage class byte at 16 and the auxiliary entry count at
            // 17.
            int value = SymbolTableEntryInputStream.ExtractInt32(symbolTableEntry, 8);
            int sectionNumber = SymbolTableEntryInputStream.ExtractInt16(symbolTableEntry, 12);
            SymbolType type = SymbolType.Create(_header, SymbolTableEntryInputStream.ExtractInt16(symbolTableEntry, 14));
            SymbolStorageClass storageClass = SymbolStorageClass.Create(_header, symbolTableEntry[16]);
            byte valuesCount = symbolTableEntry[17];
            SymbolAuxEntry[] auxillaryEntry = SymbolAuxEntry.Create(_header, storageClass, type, valuesCount);
            // Auxiliary entries follow their primary entry in the table, so they are consumed here
            // before the next symbol is read.
            for (int i = 0; i < auxillaryEntry.Length; ++i)
            {
                auxillaryEntry[i].Stream = _symbolTableInputStream.GetNextEntry();
            }
            string[] initialValue = null;
            // Hashtable returns null for a missing key, so symbols in sections not stored by Parse
            // get no initial values.
            SectionHeader sectionHeader = (SectionHeader)_sectionHeaders[sectionNumber];
            if (sectionHeader != null && valuesCount > 0)
            {
                initialValue = ExtractInitialValues(value, type, sectionHeader, auxillaryEntry[0].Stream);
            }
            // Static names are qualified by the most recent file symbol, so a file entry must come
            // before its statics. For example, file main.c followed by static x gives main..c.x.
            if (storageClass.Static)
            {
                name = _currentFileName + "." + name;
            }
            else if (storageClass.File)
            {
                if (valuesCount > 0)
                    _currentFileName = ((IAuxFileEntry)auxillaryEntry[0]).GetFileName(_stringTable).ToLower().Replace(".", "..");
                else
                    _currentFileName = name.ToLower();
            }
            return new SymbolTableEntry(name, (uint)value, sectionNumber, type, initialValue, storageClass, valuesCount, auxillaryEntry);
        }

        private string[] ExtractInitialValues(int value, SymbolType type, SectionHeader sectionHeader, byte[] auxillaryEntry)
        {
            // Each ReadValue call reads one element from the second stream. For arrays, the
            // element count comes from the 16-bit field at offset 8 of the first auxiliary entry.
            _initializationDataInputStream.Seek(sectionHeader.GetDataOffset(value));
            List<string> result = new List<string>();
            if (type.Array)
            {
                int valueCount = SymbolTableEntryInputStream.ExtractInt16(auxillaryEntry, 8);
                for (int i = 0; i < valueCount; i++)
                {
                    result.Add(type.ReadValue(_initializationDataInputStream));
                }
            }
            else
            {
                result.Add(type.ReadValue(_initializationDataInputStream));
            }
            return result.ToArray();
        }

        private string ExtractName(byte[] symbolTableEntry)
        {
            string result;
            int tag = SymbolTableEntryInputStream.ExtractInt32(symbolTableEntry, 0);
            // A zero first word means the name is not stored inline, and the next four bytes give
            // its offset in the string table.
            if (tag == 0)
            {
                int offset = SymbolTableEntryInputStream.ExtractInt32(symbolTableEntry, 4);
                result = _stringTable.StringAt(offset);
            }
            else
            {
                result = string.Empty;
                for (int i = 0; i < 8; i++)
                {
                    if (symbolTableEntry[i] != 0)
                        result += (char)symbolTableEntry[i];
                }
            }
            // Doubling dots keeps a lone dot free as the separator between scope and name, e.g.
            // .text becomes ..text.
            result = result.Replace(".", "..");
            return result;
        }
        
        private SectionHeader ExtractSection(CoffFileHeader header, CoffFileInputStream inputStream)
        {
            byte[] name = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                name[i] = (byte) inputStream.ReadInteger8();
            }
            string parsedName = ExtractName(name);
            return SectionHeader.Create(header, parsedName, inputStream);
        }
        
        private void  InitializeBuilders()
        {
            // Order matters: the casts below rely on indexes 3 and 5, and the definition builders
            // share the instance builders created before them.
            _builders[0] = new ArrayBuilder();
            _builders[1] = new SimpleBuilder();
            _builders[2] = new StringBuilder();
            _builders[3] = new StructureInstanceBuilder(_builders);
            _builders[4] = new StructureDefinitionBuilder(_header, (StructureInstanceBuilder)_builders[3], _builders);
            _builders[5] = new EnumInstanceBuilder(_builders);
            _builders[6] = new EnumDefinitionBuilder(
                (EnumInstanceBuilder)_builders[5]);
        }

        private CoffFileHeader _header;
        /// <summary>
        /// Empty until the first file symbol, so statics before it get a leading dot, e.g. .x.
        /// </summary>
        private string _currentFileName = string.Empty;
        private readonly IObjectFileParserListener _coffFileParserListener;
        private SymbolTableEntryInputStream _symbolTableInputStream;
        private CoffFileInputStream _initializationDataInputStream;
        private StringTable _stringTable;
        private Builder[] _builders;
        private FileStream _file;
        private readonly string _fileName;
        private Hashtable _sectionHeaders;
        private void  InitBlock()
        {
            _builders = new Builder[7];
            _sectionHeaders = new Hashtable();
        }
    }
}
