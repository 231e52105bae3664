using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using LorlaVex.Elf.DataModel;

namespace LorlaVex.Elf.Parser
{
    public partial class DwarfReaderV2
    {
        #region C# Structure Types

        /// <summary>
        /// Field order and Pack = 1 must match the on-disk header exactly: 4 + 2 + 4 + 1 = 11
        /// bytes, and Marshal.SizeOf of this struct is used to locate the first entry after the
        /// header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CompilationUnitHeader
        {
            public UInt32 CompilationUnitSize;
            public UInt16 Version;
            public UInt32 AbbrevOffset;
            public byte TargetAddressSize;
        }

        #endregion

        /// <summary>
        /// Absolute file offset of .debug_info. Entry positions and references are stored relative
        /// to it.
        /// </summary>
        private Int64 debugInfoStart;

        /// <summary>
        /// This determines how the elf file is parsed
        /// </summary>
        private bool isBigEndian = true;

        /// <summary>
        /// When set (the default) only defined variables are captured.  Otherwise, the output will include global and module
        /// variables that are declared but undefined.
        /// </summary>
        private bool onlyCaptureDefinedVars = true;

        /// <summary>
        /// TI is a recurring offender of wacky dwarf usage.  When we encounter certain instances, we want
        /// to do one extra thing to make the data set output slightly more reasonable.  TI assigns the base
        /// type to certain tags (DW_TAG_restrict_type, DW_TAG_register_type, etc) that we don't expect.  To
        /// handle the situation, we peek down a level of type_ref and copy the type name if not found.  Since
        /// the outermost tag name is currently used instead of the data type name, we end up with a much more
        /// appropriate looking data type.  This will dramatically impair our ability to determine what exists
        /// in memory though.
        /// </summary>
        private bool tiExtensionsEnable = false;

        /// <summary>
        /// Compute the resulting cross-referenced size for a variable if possible
        /// </summary>
        private bool computeVariableSize = true;

        #region Implementation

        /// <summary>
        /// isBigEndian controls how every multi-byte value in the DWARF sections is read.
        /// </summary>
        public DwarfReaderV2(bool isBigEndian, bool onlyCaptureDefinedVars)
        {
            this.isBigEndian = isBigEndian;
            this.onlyCaptureDefinedVars = onlyCaptureDefinedVars;
        }

        /// <summary>
        /// Parse the various sections of DWARF information
        /// </summary>
        public CompilationUnit[] Parse(BinaryReader binaryReader, Dictionary<String, Elf32_Shdr> sectionHeaders)
        {
            //
            // The debug_info section contains the first level information we're looking for:
            // Compilation Unit names, variable names, line numbers
            //
            Int64 debug_abbrev_start = sectionHeaders[".debug_abbrev"].sh_offset;
            // .debug_abbrev and .debug_info must both be present, or the indexers throw
            // KeyNotFoundException. .debug_str is optional.
            Int64 debug_abbrev_size = sectionHeaders[".debug_abbrev"].sh_size;
            debugInfoStart = sectionHeaders[".debug_info"].sh_offset;
            Int64 debug_info_size = sectionHeaders[".debug_info"].sh_size;

            //
            // We need to open the .debug_str section as well to be able to expand references to that section
            //
            BinaryReader debug_str_reader = null;
            if (sectionHeaders.ContainsKey(".debug_str"))
            {
                Elf32_Shdr shdrDebugStr = sectionHeaders[".debug_str"];
                binaryReader.BaseStream.Seek(shdrDebugStr.sh_offset, SeekOrigin.Begin);
                // The string section is copied into memory so DW_FORM_strp lookups can seek
                // without moving the main reader.
                debug_str_reader = new BinaryReader(new MemoryStream(ReadBlock(binaryReader, shdrDebugStr.sh_size)));
            }

            // First read the abbreviations into a memory stream
            // Then catalog the offsets for each abbreviation at the beginning of each Compilation Unit
            binaryReader.BaseStream.Seek(debug_abbrev_start, SeekOrigin.Begin);
            // The abbreviation section gets its own stream so its positions are section offsets,
            // matching the offsets in unit headers.
            BinaryReader abbrevReader = new BinaryReader(new MemoryStream(ReadBlock(binaryReader, (UInt64)debug_abbrev_size)));

            var abbrevLookups = new Dictionary<uint, Dictionary<uint, uint>>();

            Dictionary<uint, uint> abbrevLookup = null;

            // The process here is to catalog each debug information entry (CU, Subprogram, Var, ..)
            // as it is encountered in the sequential .debug_info section.  Once we've found all the
            // pieces, we can rebuild the graph at the end of the process.
            List<DebugInformationEntry> debugInformationEntryList = new List<DebugInformationEntry>();

            // Walk the debug information section to find and process compilation units
            binaryReader.BaseStream.Seek(debugInfoStart, SeekOrigin.Begin);
            // headerStart is an absolute file offset truncated to 32 bits. Section-relative
            // offsets are obtained by subtracting debugInfoStart.
            UInt32 headerStart = (UInt32)debugInfoStart;
            while (headerStart < debugInfoStart + debug_info_size)
            {
                // Fetch header and decode
                CompilationUnitHeader compilationUnitHeader = Utilities.ReadStruct<CompilationUnitHeader>(binaryReader, isBigEndian);
                // Dump offsets are relative to the start of .debug_info.
                DwarfDump.DumpCompilationUnitHeader(compilationUnitHeader, headerStart - (UInt32)debugInfoStart);
                
                // Fetch network of abbreviations and build up lookup dictionary
                if (abbrevLookups.ContainsKey(compilationUnitHeader.AbbrevOffset))
                {
                    abbrevLookup = abbrevLookups[compilationUnitHeader.AbbrevOffset];
                }
                else
                {
                    // Catalog the abbreviations
                    abbrevLookup = CategorizeAbbrev(abbrevReader, compilationUnitHeader.AbbrevOffset);
                    abbrevLookups[compilationUnitHeader.AbbrevOffset] = abbrevLookup;
                }
                // Reads the root entry's abbreviation code, finds that entry in the abbreviation
                // stream, skips the code and reads the tag. This leaves abbrevReader on the
                // children flag, which ProcessCompilationUnitTag reads first.
                UInt32 abbrevEntryIndex = (UInt32)ReadUnsignedLEB128(binaryReader);
                abbrevReader.BaseStream.Seek(LookupAbbrevOffset(abbrevLookup, abbrevEntryIndex), SeekOrigin.Begin);
                ReadUnsignedLEB128(abbrevReader);
                UInt32 dwTag = (UInt32)ReadUnsignedLEB128(abbrevReader);

                // Skip processing anything but compilation units (DW_TAG_compilation_unit)
                if (dwTag == (uint)EntryTag.DW_TAG_compilation_unit)
                {
                    // The unit offset is passed relative to .debug_info so references and
                    // TagPositions share one base.
                    DebugInformationEntry debugInfoEntry = ProcessCompilationUnitTag(binaryReader, abbrevReader, debug_str_reader, compilationUnitHeader, headerStart - (UInt32)debugInfoStart, abbrevEntryIndex, abbrevLookup);
                    if (debugInfoEntry != null)
                    {
                        debugInformationEntryList.Add(debugInfoEntry);
                    }
                }

                // Advance to next compilation unit and start over
                UInt64 nextHeaderStart = (UInt64)headerStart + (UInt64)compilationUnitHeader.CompilationUnitSize + 4UL;
                // Stops at or past the section end, which also keeps the UInt32 cast below from
                // wrapping.
                if (nextHeaderStart >= (UInt64)(debugInfoStart + debug_info_size))
                {
                    break;
                }
                headerStart = (UInt32)nextHeaderStart;
                // Seeking to the computed header start also skips any unit whose first entry is
                // not a compilation unit, and any bytes left unread in a processed one.
                binaryReader.BaseStream.Seek(headerStart, SeekOrigin.Begin);
            }

            //
            // Process the debugging information entries
            //
            CompilationUnit[] compilationUnits = null;
            // Parse returns null when no compilation unit entry was found.
            if (debugInformationEntryList.Count > 0)
            {
                compilationUnits = ProcessDebugInformationEntries(debugInformationEntryList);
            }

            return compilationUnits;
        }


        /// <summary>
        /// Decode the interesting items from the DIE content
        /// </summary>
        private CompilationUnit[] ProcessDebugInformationEntries(List<DebugInformationEntry> compilationUnits)
        {
            if (compilationUnits == null)
            {
                throw new ArgumentNullException("CompilationUnits");
            }

            //
            // Construct a lookup dictionary so we can cross-reference DIEs without the need to search
            // potentially large sections of our flattened tree
            //
            Dictionary<UInt64, DebugInformationEntry> debugEntryLookup = new Dictionary<UInt64, DebugInformationEntry>();
            // Only these tags are indexed. Every DW_AT_type that is resolved with the dictionary
            // indexer (variables, members, typedefs, modifiers) must point at one of them, or a
            // KeyNotFoundException ends the parse.
            List<EntryTag> typeTags = new List<EntryTag>() { EntryTag.DW_TAG_array_type, EntryTag.DW_TAG_base_type, EntryTag.DW_TAG_const_type, EntryTag.DW_TAG_enumeration_type, EntryTag.DW_TAG_pointer_type, EntryTag.DW_TAG_reference_type, EntryTag.DW_TAG_string_type, EntryTag.DW_TAG_structure_type, EntryTag.DW_TAG_subroutine_type, EntryTag.DW_TAG_typedef, EntryTag.DW_TAG_union_type, EntryTag.DW_TAG_volatile_type, EntryTag.DW_TAG_unspecified_type, EntryTag.DW_TAG_ti_restrict_type };

            // Assigned in two steps so the delegate can refer to itself when recursing into
            // children.
            Action<DebugInformationEntry> forEachEntry = null;
            forEachEntry = delegate(DebugInformationEntry entry)
            {
                if (typeTags.Contains((EntryTag)entry.Tag))
                {
                    debugEntryLookup[entry.TagPosition] = entry;
                }
                if (entry.Children != null)
                {
                    entry.Children.ForEach(forEachEntry);
                }
            };

            // Process each compilation unit
            foreach (DebugInformationEntry debugInformationEntry in compilationUnits)
            {
                // Only descendants are indexed, not the compilation unit entries themselves, and
                // keys are section-relative TagPositions.
                if (debugInformationEntry.Children != null)
                {
                    debugInformationEntry.Children.ForEach(forEachEntry);
                }
            }

            //
            // Now that we've got them, walk the tree of debug info entries, and process our interesting information
            //
            Dictionary<String, CompilationUnit> compilationUnitLookup = new Dictionary<String, CompilationUnit>();
            Dictionary<String, TypeDictionary> compilationUnitTypesDictionary = new Dictionary<String, TypeDictionary>();
            List<CompilationUnit> units = new List<CompilationUnit>();
            foreach (DebugInformationEntry compilationUnit in compilationUnits)
            {
                // Unnamed units are skipped entirely, so nothing in them reaches the output.
                if (!compilationUnit.Attributes.ContainsAttribute(Attribute.DW_AT_name))
                {
                    // Compilation unit entries are required to have a name attribute
                    continue;
                }

                if (compilationUnit.Attributes.ContainsAttribute(Attribute.DW_AT_language))
                {
                    // The attribute value is narrowed through ushort before the cast to Language.
                    Language cuLanguage = (Language)(ushort)compilationUnit.Attributes.AttributeEntry(Attribute.DW_AT_language).Value;

                    // We only care about C at the moment
                    Language[] cLanguages = new Language[] { Language.DW_LANG_C, Language.DW_LANG_C11, Language.DW_LANG_C89, Language.DW_LANG_C99 };
                    // Units without a language attribute are kept. Only a language outside this
                    // list is skipped.
                    if (Array.IndexOf(cLanguages, cuLanguage) == -1)
                    {
                        continue;
                    }
                }

                // We may have duplicate names, so we need to catalog them against our *.elf filenames and let the
                // elf file query logic sort out which types are available.  That way we don't end up with
                // one dwarf reader instance per type per file
                String compilationUnitName = compilationUnit.Attributes.AttributeEntry(Attribute.DW_AT_name).Text;

                // Fetch or create our CompilationUnit and associate any available information (offsets, etc)
                CompilationUnit currentCompilationUnit;

                // Compilation units with the same name are merged into one entry, so we look up the name first
                // and only create a new one when it is not there yet.
                TypeDictionary currentTypeDictionary;
                // Units with the same name share one CompilationUnit and one TypeDictionary, so
                // types, variables and address ranges from all of them accumulate together.
                if (compilationUnitLookup.ContainsKey(compilationUnitName))
                {
                    currentCompilationUnit = compilationUnitLookup[compilationUnitName];
                    currentTypeDictionary = compilationUnitTypesDictionary[compilationUnitName];
                }
                else
                {
                    currentCompilationUnit = new CompilationUnit();
                    currentCompilationUnit.Name = compilationUnitName;
                    currentTypeDictionary = new TypeDictionary();
                    compilationUnitLookup[compilationUnitName] = currentCompilationUnit;
                    compilationUnitTypesDictionary[compilationUnitName] = currentTypeDictionary;
                    units.Add(currentCompilationUnit);
                }
                if (compilationUnit.Attributes.ContainsAttribute(Attribute.DW_AT_comp_dir))
                {
                    currentCompilationUnit.Path = compilationUnit.Attributes.AttributeEntry(Attribute.DW_AT_comp_dir).Text;
                }

                // Fetch information about the compiler
                if (compilationUnit.Attributes.ContainsAttribute(Attribute.DW_AT_producer))
                {
                    currentCompilationUnit.Producer = compilationUnit.Attributes.AttributeEntry(Attribute.DW_AT_producer).Text;
                    // The flag is instance state read by AssignObjectType for this unit's types. A
                    // unit without a producer attribute keeps the value set by the previous unit.
                    tiExtensionsEnable = currentCompilationUnit.Producer.StartsWith("TI ");
                }

                //
                // And fetch the associated code boundaries from the optional "low/high pc" optional attributes
                //
                if (compilationUnit.Attributes.ContainsAttribute(Attribute.DW_AT_low_pc))
                {
                    // For merged units the start is the lowest low_pc and the end the highest
                    // high_pc seen among them.
                    if (currentCompilationUnit.StartingAddress == null)
                    {
                        currentCompilationUnit.StartingAddress = compilationUnit.Attributes.AttributeEntry(Attribute.DW_AT_low_pc).Value;
                    }
                    else
                    {
                        currentCompilationUnit.StartingAddress = Math.Min(currentCompilationUnit.StartingAddress.Value, compilationUnit.Attributes.AttributeEntry(Attribute.DW_AT_low_pc).Value);
                    }
                }

                if (compilationUnit.Attributes.ContainsAttribute(Attribute.DW_AT_high_pc))
                {
                    // As for subprograms below, a constant high pc is the length from the low pc
                    UInt64 highPc = compilationUnit.Attributes.AttributeEntry(Attribute.DW_AT_high_pc).Value;
                    if (compilationUnit.Attributes.AttributeEntry(Attribute.DW_AT_high_pc).ParsedType == AttributeEntry.Type.Scalar && compilationUnit.Attributes.ContainsAttribute(Attribute.DW_AT_low_pc))
                    {
                        // A constant-class high_pc is a length: a low_pc of 0x1000 and a high_pc
                        // of 0x40 give an end of 0x1040. An address-class value is used as it
                        // stands.
                        highPc += compilationUnit.Attributes.AttributeEntry(Attribute.DW_AT_low_pc).Value;
                    }
                    if (currentCompilationUnit.EndingAddress == null)
                    {
                        currentCompilationUnit.EndingAddress = highPc;
                    }
                    else
                    {
                        currentCompilationUnit.EndingAddress = Math.Max(currentCompilationUnit.EndingAddress.Value, highPc);
                    }
                }

                if (compilationUnit.Children != null)
                {
                    //
                    // Walk each child entry that we're interested in
                    //
                    List<Variable> variableList = new List<Variable>();
                    List<Subprogram> subprogramList = new List<Subprogram>();

                    foreach (DebugInformationEntry currentEntry in compilationUnit.Children)
                    {
                        if (currentEntry.Tag == (uint)EntryTag.DW_TAG_variable)
                        {
                            Variable variable = ProcessVariableTag(currentEntry, debugEntryLookup, currentTypeDictionary);
                            if (variable != null)
                            {
                                variableList.Add(variable);
                            }
                        }
                        else if (currentEntry.Tag == (uint)EntryTag.DW_TAG_subprogram)
                        {
                            // Ignore opaque tags with no information
                            if (currentEntry.Attributes.Attributes.Count <= 0)
                            {
                                // An entry with no attributes carries nothing to report.
                                continue;
                            }

                            // Subprograms with a declaration only aren't in the code yet
                            if (currentEntry.Attributes.ContainsAttribute(Attribute.DW_AT_declaration) && currentEntry.Attributes.AttributeEntry(Attribute.DW_AT_declaration).Value != 0UL)
                            {
                                // Only a non-zero declaration flag excludes the subprogram.
                                continue;
                            }

                            Subprogram subprogram = new Subprogram();
                            // The list holds the reference, so the fields filled in below still
                            // reach the output.
                            subprogramList.Add(subprogram);

                            if (currentEntry.Attributes.ContainsAttribute(Attribute.DW_AT_name))
                            {
                                subprogram.Name = currentEntry.Attributes.AttributeEntry(Attribute.DW_AT_name).Text;
                            }

                            // Fetch the low/high code addresses for this function
                            if (currentEntry.Attributes.ContainsAttribute(Attribute.DW_AT_low_pc))
                            {
                                subprogram.StartingAddress = currentEntry.Attributes.AttributeEntry(Attribute.DW_AT_low_pc).Value;
                            }
                            if (currentEntry.Attributes.ContainsAttribute(Attribute.DW_AT_high_pc))
                            {
                                AttributeEntry attributeEntry_HighPc = currentEntry.Attributes.AttributeEntry(Attribute.DW_AT_high_pc);
                                subprogram.EndingAddress = currentEntry.Attributes.AttributeEntry(Attribute.DW_AT_high_pc).Value;

                                // Example: a low_pc of 0x2000 with a scalar high_pc of 0x80 gives
                                // an EndingAddress of 0x2080.
                                if (attributeEntry_HighPc.ParsedType == AttributeEntry.Type.Scalar && currentEntry.Attributes.ContainsAttribute(Attribute.DW_AT_low_pc))
                                {
                                    // GCC isn't compliant here, so once we know the starting address we can compute the length
                                    // of the member symbol block
                                    subprogram.EndingAddress = subprogram.EndingAddress + subprogram.StartingAddress;
                                }
                            }

                            // Fetch and process the return type for the function
                            if (currentEntry.Attributes.ContainsAttribute(Attribute.DW_AT_type) && debugEntryLookup.ContainsKey(currentEntry.Attributes.AttributeEntry(Attribute.DW_AT_type).Value))
                            {
                                // Unlike variables, a return type is only resolved when its target
                                // is indexed; otherwise ReturnValue stays unset.
                                DebugInformationEntry typeDebugEntry = debugEntryLookup[currentEntry.Attributes.AttributeEntry(Attribute.DW_AT_type).Value];
                                subprogram.ReturnValue = new ReturnValue();
                                AssignObjectType(debugEntryLookup, typeDebugEntry, subprogram.ReturnValue.TypeReference, currentTypeDictionary);
                            }

                            if (currentEntry.Children != null && currentEntry.Children.Count > 0)
                            {
                                //
                                // Function parameters
                                //
                                List<Member> parameterList = new List<Member>();
                                List<Variable> variables = new List<Variable>();
                                foreach (DebugInformationEntry parameterEntry in currentEntry.Children)
                                {
                                    if (parameterEntry.Tag == (uint)EntryTag.DW_TAG_formal_parameter)
                                    {
                                        Member parameter = ProcessMemberTag(debugEntryLookup, parameterEntry, currentTypeDictionary);
                                        if (parameter != null)
                                        {
                                            parameterList.Add(parameter);
                                        }
                                    }
                                    else if (parameterEntry.Tag == (uint)EntryTag.DW_TAG_variable)
                                    {
                                        // Function variable declarations
                                        if (parameterEntry.Attributes.ContainsAttribute(Attribute.DW_AT_location))
                                        {
                                            // Only function-level variables with a static address
                                            // expression are kept. Any other location expression
                                            // yields null and the variable is dropped.
                                            AttributeEntry attributeEntry_Location = parameterEntry.Attributes.AttributeEntry(Attribute.DW_AT_location);

                                            // The DW_AT_location expression is decoded using its length and its opcode
                                            // to tell us where the address was stored.  In one case a uint16 or uint32
                                            // was made available, while the other used a LEB128 encoded address.
                                            UInt32? globalVariableAddress = ProcessLocationExpression_Global(attributeEntry_Location.BlockValue);
                                            if (globalVariableAddress != null)
                                            {
                                                Variable variable = ProcessVariableTag(parameterEntry, debugEntryLookup, currentTypeDictionary);
                                                if (variable != null)
                                                {
                                                    variables.Add(variable);
                                                }
                                            }
                                        }
                                    }
                                    else if (parameterEntry.Tag == (uint)EntryTag.DW_TAG_lexical_block)
                                    {
                                        // Variables from nested blocks are flattened into the
                                        // subprogram's variable list, with no record of the block.
                                        ProcessLexicalBlockTag(parameterEntry, debugEntryLookup, currentTypeDictionary, variables);
                                    }
                                }

                                if (parameterList.Count > 0)
                                {
                                    subprogram.Parameters = parameterList.ToArray();
                                }
                                if (variables.Count > 0)
                                {
                                    subprogram.Variables = variables.ToArray();
                                }
                            }
                        }
                    }

                    // Update the compilation unit global variable and function lists with captured information
                    if (variableList.Count > 0)
                    {
                        // Retain additional information like location info, so we merge these rather than overriding entirely
                        if (currentCompilationUnit.Variables != null)
                        {
                            // Earlier same-name units' variables are placed first, so the merged
                            // array keeps them ahead of the new ones.
                            variableList.InsertRange(0, currentCompilationUnit.Variables);
                        }
                        currentCompilationUnit.Variables = variableList.ToArray();
                    }
                    if (subprogramList.Count > 0)
                    {
                        // Merge the read subprograms, rather than overriding entirely
                        if (currentCompilationUnit.Subprograms != null)
                        {
                            // Same merge as for variables: the earlier subprograms come first.
                            subprogramList.InsertRange(0, currentCompilationUnit.Subprograms);
                        }
                        currentCompilationUnit.Subprograms = subprogramList.ToArray();
                    }

                    // Compute the size on a variable if possible
                    if (computeVariableSize)
                    {
                        // variableList now also holds the variables merged from earlier same-name
                        // units, so their sizes are recomputed against the shared type dictionary.
                        foreach (Variable variable in variableList)
                        {
                            PostProcessVariable(currentTypeDictionary, variable);
                        }
                        foreach (Subprogram subprogram in subprogramList)
                        {
                            if (subprogram.Variables != null)
                            {
                                foreach (Variable variable in subprogram.Variables)
                                {
                                    PostProcessVariable(currentTypeDictionary, variable);
                                }
                            }
                        }
                    }
                }

                //
                // Now connect the collections of built information to the currently available compilation unit
                //
                if (currentTypeDictionary.TypeDefs.Count > 0)
                {
                    // Rebuilt from the whole shared dictionary on every pass, so the last
                    // same-name unit leaves the full set of types.
                    currentCompilationUnit.TypeDefs = new List<TypeDefinition>(currentTypeDictionary.TypeDefs.Values).ToArray();
                }
                if (currentTypeDictionary.Enums.Count > 0)
                {
                    currentCompilationUnit.Enums = new List<Enumeration>(currentTypeDictionary.Enums.Values).ToArray();
                }
                if (currentTypeDictionary.Structs.Count > 0)
                {
                    currentCompilationUnit.Structs = new List<Struct>(currentTypeDictionary.Structs.Values).ToArray();
                }
                if (currentTypeDictionary.Unions.Count > 0)
                {
                    currentCompilationUnit.Unions = new List<Union>(currentTypeDictionary.Unions.Values).ToArray();
                }
                if (currentTypeDictionary.Subroutines.Count > 0)
                {
                    currentCompilationUnit.Subroutines = new List<Subroutine>(currentTypeDictionary.Subroutines.Values).ToArray();
                }
            }

            //
            // Return results
            //
            if (units.Count > 0)
            {
                return units.ToArray();
            }

            // Returns null rather than an empty array when no unit passes the filters.
            return null;
        }

        /// <summary>
        /// DW_TAG_lexical_block describes an "encapsulation block" which represents a code scope.  For example 
        /// <source>
        ///
        /// void functionWithScope(void)
        /// {
        ///     uint32_t variableFunctionScope;
        ///
        ///     // Switch to variable visibility limited to just entries in this scope
        ///     // (which is every entry until the scope is closed below
        ///     {
        ///         uint32_t variableScope;
        ///     }
        /// }
        /// </source>
        /// The last item listed wouldn't be visible outside its scope, and so the compiler
        /// must be able to track the life of a variable through the block.  The loader code is not 
        /// necessarily as interested in this information, so we note it and include it in our output directly
        /// rather than hiding the scope.
        /// Ultimately, this is conditioning data to show information to the user.  The concept of the information
        /// is valuable to us, but in terms of production, we're more interested in what is listed as an actual 
        /// subprogram (or as a global).
        /// </summary>
        private void ProcessLexicalBlockTag(DebugInformationEntry debugInfoEntry, Dictionary<UInt64, DebugInformationEntry> debugEntryLookup, TypeDictionary typeDictionary, List<Variable> programGlobalVariables)
        {
            if (debugInfoEntry.Children != null)
            {
                foreach (DebugInformationEntry variableDie in debugInfoEntry.Children)
                {
                    // Only variables with a static address are collected. Nested blocks are
                    // searched recursively and their variables appended to the same list.
                    if (variableDie.Tag == (uint)EntryTag.DW_TAG_variable && variableDie.Attributes.ContainsAttribute(Attribute.DW_AT_location))
                    {
                        AttributeEntry attributeEntry_Location = variableDie.Attributes.AttributeEntry(Attribute.DW_AT_location);

                        // The DW_AT_location expression is decoded using its length and its opcode
                        // to tell us where the address was stored.  In one case a uint16 or uint32
                        // was made available, while the other used a LEB128 encoded address.
                        UInt32? globalVariableAddress = ProcessLocationExpression_Global(attributeEntry_Location.BlockValue);
                        if (globalVariableAddress != null)
                        {
                            Variable variable = ProcessVariableTag(variableDie, debugEntryLookup, typeDictionary);
                            if (variable != null)
                            {
                                programGlobalVariables.Add(variable);
                            }
                        }
                    }
                    else if (variableDie.Tag == (uint)EntryTag.DW_TAG_lexical_block)
                    {
                        ProcessLexicalBlockTag(variableDie, debugEntryLookup, typeDictionary, programGlobalVariables);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for declarations when only defined variables are wanted, and for entries
        /// without a non-empty name or without a type.
        /// </summary>
        private Variable ProcessVariableTag(DebugInformationEntry debugInfoEntry, Dictionary<UInt64, DebugInformationEntry> debugEntryLookup, TypeDictionary typeDictionary)
        {
            // Seems variables can be declared and the type isn't supported or unavailable.  We only want the defined variables (generally)
            if (onlyCaptureDefinedVars && debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_declaration) &&  debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_declaration).Value > 0U)
            {
                return null;
            }

            if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_name) && debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_type) && !String.IsNullOrEmpty(debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_name).Text))
            {
                Variable variable = new Variable();
                variable.Name = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_name).Text;

                // It seems in some cases it's possible to have a location expression with an error type, and so we only
                // want to add it as a location overlay if it has what we consider to be a valid/known expression
                if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_location))
                {
                    // If the location is not a recognized static address, Address stays null but
                    // the variable is still returned.
                    AttributeEntry attributeEntry_Location = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_location);

                    // The DW_AT_location expression is decoded using its length and its opcode
                    // to tell us where the address was stored.  In one case a uint16 or uint32
                    // was made available, while the other used a LEB128 encoded address.
                    variable.Address = ProcessLocationExpression_Global(attributeEntry_Location.BlockValue);
                }

                // Fetch the reference to the type for the variable and include it in the output
                variable.TypeReference = new TypeReference();
                // The type target must be indexed in debugEntryLookup, or this throws
                // KeyNotFoundException.
                AssignObjectType(debugEntryLookup, debugEntryLookup[debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_type).Value], variable.TypeReference, typeDictionary);

                return variable;
            }

            return null;
        }


        /// <summary>
        /// Once we've collected all the object types, we can process the aggregate size of a variable
        /// as it applies to primitives, pointers, arrays, custom types...
        /// </summary>
        private void PostProcessVariable(TypeDictionary typeDictionary, Variable variable)
        {
            if (typeDictionary == null)
            {
                throw new ArgumentNullException("typeDictionary");
            }

            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }

            if (variable.TypeReference != null)
            {
                UInt64? size = AggregateSize(typeDictionary, variable.TypeReference, 1);
                if (size != null)
                {
                    // The size is left untouched when it cannot be derived.
                    variable.SizeInBytes = size.Value;
                }
            }
        }

        /// <summary>
        /// Walks the modifiers outermost first. For char *p[8] with no pointer byte size, the array
        /// sets the multiplier to 8 and the pointer returns 4 * 8 = 32.
        /// </summary>
        private UInt64? AggregateSize(TypeDictionary typeDictionary, TypeReference typeReference, UInt64 arrayMultiplier)
        {
            // Pointer width used when the pointer entry carries no byte size.
            UInt32 codeAddressSize = 4;
            if (typeReference.TypeModifiers != null)
            {
                foreach (TypeModifier typeModifier in typeReference.TypeModifiers)
                {
                    if (typeModifier is ArrayModifier)
                    {
                        ArrayModifier arrayModifier = typeModifier as ArrayModifier;
                        if (arrayModifier.SizeInBytesSpecified && arrayModifier.SizeInBytes > 0)
                        {
                            // An explicit array byte size is taken as the total, so the element
                            // multiplier is not applied to it.
                            return arrayModifier.SizeInBytes;
                        }
                        if (arrayModifier.Dimensions != null)
                        {
                            foreach (DimensionInfo dimensionInfo in arrayModifier.Dimensions)
                            {
                                UInt64 minValue = dimensionInfo.LowerBoundSpecified ? dimensionInfo.LowerBound : 0;
                                if (dimensionInfo.UpperBoundSpecified)
                                {
                                    // A zero lower bound with an upper bound of UInt32.MaxValue
                                    // yields no size at all.
                                    if (minValue == 0 && dimensionInfo.UpperBound == UInt32.MaxValue)
                                    {
                                        return null;
                                    }

                                    // The element count is upper - lower + 1. For int a[3][4] the
                                    // bounds 0..2 and 0..3 give 3 * 4 = 12, and with a 4-byte int
                                    // the result is 48.
                                    arrayMultiplier *= dimensionInfo.UpperBound - minValue + 1;
                                }
                            }
                        }
                    }
                    // The first pointer ends the walk: the size of what it points to does not
                    // count, only the pointer width times the elements.
                    if (typeModifier is PointerModifier)
                    {
                        PointerModifier pointerModifier = typeModifier as PointerModifier;
                        if (pointerModifier.SizeInBytesSpecified)
                        {
                            return pointerModifier.SizeInBytes * arrayMultiplier;
                        }
                        return codeAddressSize * arrayMultiplier;
                    }
                } // end foreach typemodifier
            }

            switch (typeReference.Namespace)
            {
                case TypeReference.TypeNamespace.Enumeration:
                    if (!typeDictionary.Enums.ContainsKey(typeReference.Name))
                    {
                        return null;
                    }
                    Enumeration enumeration = typeDictionary.Enums[typeReference.Name];
                    // Sizes for named types are found by name in the unit's dictionary and
                    // truncated to 32 bits after multiplying.
                    uint? enumerationSize = (enumeration.SizeInBytesSpecified) ? (uint)(enumeration.SizeInBytes * arrayMultiplier) : (uint?)null;
                    if (enumerationSize == null)
                    {
                        return null;
                    }
                    return enumerationSize.Value;
                case TypeReference.TypeNamespace.Fundamental:
                    uint? fundamentalSize = (typeReference.SizeInBytesSpecified) ? (uint)(typeReference.SizeInBytes * arrayMultiplier) : (uint?)null;
                    if (fundamentalSize == null)
                    {
                        return null;
                    }
                    return fundamentalSize.Value;
                case TypeReference.TypeNamespace.Subroutine:
                    // Function types have no size here.
                    return null;
                case TypeReference.TypeNamespace.Union:
                    if (!typeDictionary.Unions.ContainsKey(typeReference.Name))
                    {
                        return null;
                    }
                    Union union = typeDictionary.Unions[typeReference.Name];
                    uint? unionSize = (union.SizeInBytesSpecified) ? (uint)(union.SizeInBytes * arrayMultiplier) : (uint?)null;
                    if (unionSize == null)
                    {
                        return null;
                    }
                    return unionSize.Value;
                case TypeReference.TypeNamespace.Struct:
                    if (!typeDictionary.Structs.ContainsKey(typeReference.Name))
                    {
                        return null;
                    }
                    Struct structure = typeDictionary.Structs[typeReference.Name];
                    uint? structureSize = (structure.SizeInBytesSpecified) ? (uint)(structure.SizeInBytes * arrayMultiplier) : (uint?)null;
                    if (structureSize == null)
                    {
                        return null;
                    }
                    return structureSize.Value;
                case TypeReference.TypeNamespace.TypeDefinition:
                    if (!typeDictionary.TypeDefs.ContainsKey(typeReference.Name))
                    {
                        return null;
                    }
                    TypeDefinition typeDef = typeDictionary.TypeDefs[typeReference.Name];
                    if (typeDef.TypeReference != null)
                    {
                        // A typedef passes the accumulated multiplier on, so an array of typedefs
                        // is sized as an array of the target type.
                        return AggregateSize(typeDictionary, typeDef.TypeReference, arrayMultiplier);
                    }
                    return null;
                default:
                    // Any other namespace aborts the whole parse rather than skipping the
                    // variable.
                    throw new ApplicationException("AggregateSize:: Unexpected/unknown TypeReference encountered");
            }
        }

        /// <summary>
        /// Strips the modifiers, then fills typeReference from the base entry's tag. A tag that
        /// matches none of the cases leaves Name and Namespace unset.
        /// </summary>
        private void AssignObjectType(Dictionary<UInt64, DebugInformationEntry> debugEntryLookup, DebugInformationEntry debugInfoEntry, TypeReference typeReference, TypeDictionary typeDictionary)
        {
            // Decode nested items like pointers, const, functions,...
            List<TypeModifier> typeModifiers = new List<TypeModifier>();
            DebugInformationEntry baseDebugInfoEntry = ProcessTypeModifiers(debugEntryLookup, debugInfoEntry, typeModifiers);
            if (typeModifiers.Count > 0)
            {
                typeReference.TypeModifiers = typeModifiers.ToArray();
            }

            // Now process/collect our type representation
            if (baseDebugInfoEntry.Tag == (uint)EntryTag.DW_TAG_typedef)
            {
                ProcessTypedefTag(debugEntryLookup, baseDebugInfoEntry, typeReference, typeDictionary);
            }
            if (baseDebugInfoEntry.Tag == (uint)EntryTag.DW_TAG_enumeration_type)
            {
                ProcessEnumTag(baseDebugInfoEntry, typeReference, typeDictionary);
            }
            if (baseDebugInfoEntry.Tag == (uint)EntryTag.DW_TAG_structure_type)
            {
                ProcessStructTag(debugEntryLookup, baseDebugInfoEntry, typeReference, typeDictionary);
            }
            if (baseDebugInfoEntry.Tag == (uint)EntryTag.DW_TAG_subroutine_type)
            {
                ProcessSubroutineTag(debugEntryLookup, baseDebugInfoEntry, typeReference, typeDictionary);
            }
            if (baseDebugInfoEntry.Tag == (uint)EntryTag.DW_TAG_union_type)
            {
                ProcessUnionTag(debugEntryLookup, baseDebugInfoEntry, typeReference, typeDictionary);
            }

            // DW_TAG_base_types are primitives of course
            if (baseDebugInfoEntry.Tag == (uint)EntryTag.DW_TAG_base_type)
            {
                // A base type without a name leaves the reference without a name or namespace, so
                // no size is computed for it.
                if (baseDebugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_name))
                {
                    typeReference.Name = baseDebugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_name).Text;
                    typeReference.Namespace = TypeReference.TypeNamespace.Fundamental;

                    if (baseDebugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_byte_size))
                    {
                        typeReference.SizeInBytes = baseDebugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_byte_size).Value;
                    }
                }
            }

            // Void pointers are shown as being DW_TAG_unspecified_type
            if (baseDebugInfoEntry.Tag == (uint)EntryTag.DW_TAG_unspecified_type)
            {
                if (baseDebugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_name))
                {
                    typeReference.Name = baseDebugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_name).Text;
                    typeReference.Namespace = TypeReference.TypeNamespace.Fundamental;
                }
                else
                {
                    typeReference.Name = "void";
                    typeReference.Namespace = TypeReference.TypeNamespace.Fundamental;
                }
            }

            // Take a peek "under-the-sheets" for these TI extensions that have zero connection to the actual memory location 
            if (tiExtensionsEnable)
            {
                if (baseDebugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_type))
                {
                    if (baseDebugInfoEntry.Tag == (uint)EntryTag.DW_TAG_ti_restrict_type || baseDebugInfoEntry.Tag == (uint)EntryTag.DW_TAG_ti_shared_type || baseDebugInfoEntry.Tag == (uint)EntryTag.DW_TAG_ti_cregister_type || baseDebugInfoEntry.Tag == (uint)EntryTag.DW_TAG_ti_assign_type || baseDebugInfoEntry.Tag == (uint)EntryTag.DW_TAG_ti_register_type)
                    {
                        // When enabled, the TI wrapper tag is replaced by its underlying type,
                        // which overwrites Name, Namespace and, if any are found, TypeModifiers on
                        // the same reference.
                        AssignObjectType(debugEntryLookup, debugEntryLookup[baseDebugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_type).Value], typeReference, typeDictionary);
                    }
                }
            }
        }

        private void ProcessSubroutineTag(Dictionary<UInt64, DebugInformationEntry> debugEntryLookup, DebugInformationEntry debugInfoEntry, TypeReference typeReference, TypeDictionary typeDictionary)
        {
            typeReference.Namespace = TypeReference.TypeNamespace.Subroutine;
            if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_name))
            {
                typeReference.Name = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_name).Text;
            }
            // Anonymous entries are numbered by the current dictionary count: with two subroutines
            // already present, the name is UnspecifiedSubroutineName_2.
            if (String.IsNullOrEmpty(typeReference.Name))
            {
                // Subroutines/function pointers can be anonymous so we need to give them a name in the dictionary
                typeReference.Name = String.Format("UnspecifiedSubroutineName_{0}", typeDictionary.Subroutines.Count);
            }

            // Keyed by name: a later entry with the same name keeps the first definition.
            if (!typeDictionary.Subroutines.ContainsKey(typeReference.Name))
            {
                Subroutine subroutine = new Subroutine();
                subroutine.Name = typeReference.Name;
                // Registered before the return type and parameters are resolved, so a type that
                // refers back to this subroutine finds it and the recursion ends.
                typeDictionary.Subroutines[subroutine.Name] = subroutine;

                if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_type))
                {
                    subroutine.ReturnValue = new ReturnValue();
                    AssignObjectType(debugEntryLookup, debugEntryLookup[debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_type).Value], subroutine.ReturnValue.TypeReference, typeDictionary);
                }

                if (debugInfoEntry.Children != null && debugInfoEntry.Children.Count > 0)
                {
                    List<Member> parameterList = new List<Member>();
                    foreach (DebugInformationEntry memberEntry in debugInfoEntry.Children)
                    {
                        if (memberEntry.Tag == (uint)EntryTag.DW_TAG_formal_parameter)
                        {
                            Member parameter = ProcessMemberTag(debugEntryLookup, memberEntry, typeDictionary);
                            if (parameter != null)
                            {
                                parameterList.Add(parameter);
                            }
                        }
                    }

                    if (parameterList.Count > 0)
                    {
                        subroutine.Parameters = parameterList.ToArray();
                    }
                }
            }
        }

        private void ProcessStructTag(Dictionary<UInt64, DebugInformationEntry> debugEntryLookup, DebugInformationEntry debugInfoEntry, TypeReference typeReference, TypeDictionary typeDictionary)
        {
            typeReference.Namespace = TypeReference.TypeNamespace.Struct;
            if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_name))
            {
                typeReference.Name = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_name).Text;
            }
            if (String.IsNullOrEmpty(typeReference.Name))
            {
                // Anonymous structs are numbered by the current count, so each anonymous struct
                // entry gets its own key.
                typeReference.Name = String.Format("UnspecifiedStructureName_{0}", typeDictionary.Structs.Count);
            }

            // A struct with no children (a forward declaration) sets the reference but is not
            // registered, so a later full definition under that name can still be stored.
            if (!typeDictionary.Structs.ContainsKey(typeReference.Name) && debugInfoEntry.Children != null) // Avoid redundant definitions and verbosity
            {
                Struct structure = new Struct();
                structure.Name = typeReference.Name;
                // Registered before the members are processed, so a member that points back to
                // this struct finds it instead of recursing without end.
                typeDictionary.Structs[structure.Name] = structure;

                if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_byte_size))
                {
                    structure.SizeInBytes = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_byte_size).Value;
                }

                List<Member> memberList = new List<Member>();
                foreach (DebugInformationEntry memberEntry in debugInfoEntry.Children)
                {
                    if (memberEntry.Tag == (uint)EntryTag.DW_TAG_member)
                    {
                        Member member = ProcessMemberTag(debugEntryLookup, memberEntry, typeDictionary);
                        if (member != null)
                        {
                            memberList.Add(member);
                        }
                    }
                }

                if (memberList.Count > 0)
                {
                    structure.Members = memberList.ToArray();
                }
            }
        }

        private void ProcessUnionTag(Dictionary<UInt64, DebugInformationEntry> debugEntryLookup, DebugInformationEntry debugInfoEntry, TypeReference typeReference, TypeDictionary typeDictionary)
        {
            typeReference.Namespace = TypeReference.TypeNamespace.Union;
            if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_name))
            {
                typeReference.Name = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_name).Text;
            }
            if (String.IsNullOrEmpty(typeReference.Name))
            {
                typeReference.Name = String.Format("UnspecifiedUnionName_{0}", typeDictionary.Unions.Count);
            }

            // Same rules as for structs: only entries with children are stored, and the first
            // definition for a name wins.
            if (!typeDictionary.Unions.ContainsKey(typeReference.Name) && debugInfoEntry.Children != null) // Avoid redundant definitions and verbosity
            {
                Union union = new Union();
                union.Name = typeReference.Name;
                // Registered before the members so self-referencing unions end the recursion.
                typeDictionary.Unions[union.Name] = union;

                if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_byte_size))
                {
                    union.SizeInBytes = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_byte_size).Value;
                }

                List<Member> memberList = new List<Member>();
                foreach (DebugInformationEntry memberEntry in debugInfoEntry.Children)
                {
                    if (memberEntry.Tag == (uint)EntryTag.DW_TAG_member)
                    {
                        Member member = ProcessMemberTag(debugEntryLookup, memberEntry, typeDictionary);
                        if (member != null)
                        {
                            memberList.Add(member);
                        }
                    }
                }

                if (memberList.Count > 0)
                {
                    union.Members = memberList.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns null for an entry without DW_AT_type. A missing name is allowed, which suits
        /// anonymous members.
        /// </summary>
        private Member ProcessMemberTag(Dictionary<UInt64, DebugInformationEntry> debugEntryLookup, DebugInformationEntry debugInfoEntry, TypeDictionary typeDictionary)
        {
            if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_type))
            {
                Member member = new Member();
                if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_name))
                {
                    member.Name = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_name).Text;
                }

                // Fetch (or in turn create) the object type that this member is a type of
                member.TypeReference = new TypeReference();
                AssignObjectType(debugEntryLookup, debugEntryLookup[debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_type).Value], member.TypeReference, typeDictionary);

                if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_data_member_location))
                {
                    AttributeEntry attributeEntry = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_data_member_location);
                    // A constant form gives the offset directly. A block form is decoded as a
                    // location expression.
                    if (attributeEntry.BlockValue == null)
                    {
                        member.Offset = attributeEntry.Value;
                    }
                    else
                    {
                        // It seems that the expression may be present instead of a simple offset, so we decode it to get
                        // the offset from the beginning of the structure/union
                        UInt32? offset = ProcessLocationExpression_Global(attributeEntry.BlockValue);
                        // If the expression is not recognized, the offset keeps its default value.
                        if (offset != null)
                        {
                            member.Offset = offset.Value;
                        }
                    }
                }
                if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_bit_size))
                {
                    member.BitCount = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_bit_size).Value;
                }
                if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_bit_offset))
                {
                    member.BitOffset = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_bit_offset).Value;
                }

                return member;
            }

            return null;
        }

        /// <summary>
        /// Recognizes only DW_OP_addr with a 2- or 4-byte operand and DW_OP_plus_uconst. Anything
        /// else yields null.
        /// </summary>
        private UInt32? ProcessLocationExpression_Global(byte[] expression)
        {
            // Null, empty and single-byte expressions carry no operand.
            if (expression == null || expression.Length <= 1)
            {
                // GCC leaves empty location expressions as length of 1, so just skip them
                return null;
            }

            UInt32? globalVariableAddress;

            BinaryReader expressionReader = new BinaryReader(new MemoryStream(expression));

            // The address location is determined by the opcode and the expression length.  For the
            // "fixed address" opcode, the length tells us whether a 2 or 4 byte address follows; for
            // the unsigned constant opcode, the value is LEB128 encoded.
            byte opCode = expressionReader.ReadByte();
            switch (opCode)
            {
                case (byte)LocationOpCode.DW_OP_addr:
                    // The total length picks the operand width: 3 bytes means a 16-bit address and
                    // 5 bytes means a 32-bit one, read in the file's byte order.
                    switch (expression.Length)
                    {
                        case 1 + 2: // opcode (1 byte) + address (2 bytes)
                            globalVariableAddress = this.ReadUint<UInt16>(expressionReader);
                            break;
                        case 1 + 4: // opcode (1 byte) + address (4 bytes)
                            globalVariableAddress = this.ReadUint<UInt32>(expressionReader);
                            break;
                        // Other lengths, for example 9 for a 64-bit address, give null.
                        default:
                            globalVariableAddress = null;
                            break;
                    }
                    break;
                case (byte)LocationOpCode.DW_OP_plus_uconst:
                    // Used for member offsets, where the LEB128 operand is the byte offset from
                    // the start of the structure. It is truncated to 32 bits.
                    globalVariableAddress = (UInt32)ReadUnsignedLEB128(expressionReader);
                    break;
                default:
                    globalVariableAddress = null;
                    break;
            }

            return globalVariableAddress;
        }

        private void ProcessEnumTag(DebugInformationEntry debugInfoEntry, TypeReference typeReference, TypeDictionary typeDictionary)
        {
            // An enum with no children is not processed at all, and the reference keeps no name or
            // namespace.
            if (debugInfoEntry.Children != null)
            {
                Enumeration enumeration = new Enumeration();

                // Enumerations that are part of a typedef are simply given
                // the typedef name for the type, but the inner type may be anonymous
                if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_name))
                {
                    enumeration.Name = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_name).Text;
                }

                // Did not get a name for this one, so we create one based on how many unreferenced enums we've accumulated so far
                if (String.IsNullOrEmpty(enumeration.Name))
                {
                    // Anonymous enums are numbered by the current count, for example
                    // UnspecifiedEnumerationName_0 for the first.
                    enumeration.Name = String.Format("UnspecifiedEnumerationName_{0}", typeDictionary.Enums.Count);
                }

                // Accumulate the type reference information
                typeReference.Name = enumeration.Name;
                typeReference.Namespace = TypeReference.TypeNamespace.Enumeration;

                if (!typeDictionary.Enums.ContainsKey(enumeration.Name))
                {
                    if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_byte_size))
                    {
                        enumeration.SizeInBytes = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_byte_size).Value;
                    }

                    List<Enumerator> enumeratorList = new List<Enumerator>();
                    foreach (DebugInformationEntry enumeratorEntry in debugInfoEntry.Children)
                    {
                        if (enumeratorEntry.Tag == (uint)EntryTag.DW_TAG_enumerator)
                        {
                            Enumerator enumerator = ProcessEnumeratorTag(enumeratorEntry);
                            if (enumerator != null)
                            {
                                enumeratorList.Add(enumerator);
                            }
                        }
                    }

                    if (enumeratorList.Count > 0)
                    {
                        enumeration.Enumerators = enumeratorList.ToArray();
                    }

                    // Registration happens after the enumerators are read. Enumerators refer to no
                    // other types, so nothing can re-enter here first.
                    typeDictionary.Enums[enumeration.Name] = enumeration;
                }
            }
        }

        private Enumerator ProcessEnumeratorTag(DebugInformationEntry debugInfoEntry)
        {
            // An enumerator needs both a name and a constant value, or it is dropped.
            if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_name) && debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_const_value))
            {
                return new Enumerator()
                {
                    Name = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_name).Text,
                    Value = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_const_value).Value
                };
            }

            return null;
        }

        private void ProcessTypedefTag(Dictionary<UInt64, DebugInformationEntry> debugEntryLookup, DebugInformationEntry debugInfoEntry, TypeReference typeReference, TypeDictionary typeDictionary)
        {
            // A typedef without a name or a target type is ignored and the reference stays unset.
            if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_name) && debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_type))
            {
                TypeDefinition typeDef = new TypeDefinition();
                typeDef.Name = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_name).Text;

                typeReference.Name = typeDef.Name;
                typeReference.Namespace = TypeReference.TypeNamespace.TypeDefinition;
  
                if (!typeDictionary.TypeDefs.ContainsKey(typeDef.Name))
                {
                    // Fetch the reference to the concrete type of the typedef
                    typeDef.TypeReference = new TypeReference();
                    // The struct and union registration done before members is what ends the
                    // recursion when the target refers back to this typedef.
                    AssignObjectType(debugEntryLookup, debugEntryLookup[debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_type).Value], typeDef.TypeReference, typeDictionary);

                    // Resolving the target can register this same name again, for example typedef
                    // struct node node whose struct holds a node pointer. The second check keeps
                    // that entry.
                    if (!typeDictionary.TypeDefs.ContainsKey(typeDef.Name))
                    {
                        typeDictionary.TypeDefs[typeDef.Name] = typeDef;
                    }
                }
            }
        }

        /// <summary>
        /// Collects modifiers outermost first and returns the first entry that is not a modifier. A
        /// modifier with no DW_AT_type, such as a pointer to void, is returned itself.
        /// </summary>
        private DebugInformationEntry ProcessTypeModifiers(Dictionary<UInt64, DebugInformationEntry> debugEntryLookup, DebugInformationEntry debugInfoEntry, List<TypeModifier> typeModifiers)
        {
            // Remembers the count so the walk only follows DW_AT_type from entries that actually
            // added a modifier. A typedef, struct or base type stops the walk.
            int currentCount = typeModifiers.Count;

            if (debugInfoEntry.Tag == (uint)EntryTag.DW_TAG_pointer_type)
            {
                PointerModifier pointerModifier = new PointerModifier();
                if (debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_byte_size))
                {
                    pointerModifier.SizeInBytes = debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_byte_size).Value;
                }

                typeModifiers.Add(pointerModifier);
            }
            else if (debugInfoEntry.Tag == (uint)EntryTag.DW_TAG_const_type)
            {
                typeModifiers.Add(new ConstModifier());
            }
            else if (debugInfoEntry.Tag == (uint)EntryTag.DW_TAG_reference_type)
            {
                typeModifiers.Add(new ReferenceModifier());
            }
            else if (debugInfoEntry.Tag == (uint)EntryTag.DW_TAG_volatile_type)
            {
                typeModifiers.Add(new VolatileModifier());
            }
            else if (debugInfoEntry.Tag == (uint)EntryTag.DW_TAG_array_type)
            {
                ArrayModifier arrayModifier = new ArrayModifier();
                typeModifiers.Add(arrayModifier);
                if (debugInfoEntry.Children != null)
                {
                    List<DimensionInfo> dimensionList = new List<DimensionInfo>();
                    foreach (DebugInformationEntry subrangeEntry in debugInfoEntry.Children)
                    {
                        if (subrangeEntry.Tag == (uint)EntryTag.DW_TAG_subrange_type)
                        {
                            DimensionInfo dimensionInfo = new DimensionInfo();
                            dimensionList.Add(dimensionInfo);
                            // Each subrange becomes one dimension. A missing bound leaves that
                            // bound unspecified, and AggregateSize then ignores the dimension.
                            if (subrangeEntry.Attributes.ContainsAttribute(Attribute.DW_AT_upper_bound))
                            {
                                dimensionInfo.UpperBound = subrangeEntry.Attributes.AttributeEntry(Attribute.DW_AT_upper_bound).Value;
                            }
                            if (subrangeEntry.Attributes.ContainsAttribute(Attribute.DW_AT_lower_bound))
                            {
                                dimensionInfo.LowerBound = subrangeEntry.Attributes.AttributeEntry(Attribute.DW_AT_lower_bound).Value;
                            }
                        }
                    }

                    if (dimensionList.Count > 0)
                    {
                        arrayModifier.Dimensions = dimensionList.ToArray();
                    }
                }
                // Stride and byte size may sit on the array entry or on one of its direct
                // children, such as a subrange. The first match found is used.
                AttributeEntry attributeEntry = DebugInfoEntryOrChildAttributeEntry(debugInfoEntry, Attribute.DW_AT_stride_size, 1);
                if (attributeEntry != null)
                {
                    arrayModifier.ElementSizeInBits = attributeEntry.Value;
                }

                attributeEntry = DebugInfoEntryOrChildAttributeEntry(debugInfoEntry, Attribute.DW_AT_byte_size, 1);
                if (attributeEntry != null)
                {
                    arrayModifier.SizeInBytes = attributeEntry.Value;
                }
            }

            // In some cases we may not have picked up a type modifier, so we ensure we have something we added before switching to the next datatype
            if (typeModifiers.Count > currentCount && debugInfoEntry.Attributes.ContainsAttribute(Attribute.DW_AT_type))
            {
                // Recursion runs once per modifier level, so the depth equals the number of
                // stacked modifiers.
                debugInfoEntry = ProcessTypeModifiers(debugEntryLookup, debugEntryLookup[debugInfoEntry.Attributes.AttributeEntry(Attribute.DW_AT_type).Value], typeModifiers);
            }
            return debugInfoEntry;
        }

        /// <summary>
        /// Checks the entry itself first, then children depth-first down to childDepth levels. The
        /// first match wins.
        /// </summary>
        private AttributeEntry DebugInfoEntryOrChildAttributeEntry(DebugInformationEntry debugInfoEntry, Attribute attribute, int childDepth)
        {
            // Traverse down until we've found an attribute that's present with the attributes attached at the supplied depth/level
            if (debugInfoEntry.Attributes.ContainsAttribute(attribute))
            {
                return debugInfoEntry.Attributes.AttributeEntry(attribute);
            }
            if (childDepth > 0 && debugInfoEntry.Children != null)
            {
                foreach (DebugInformationEntry child in debugInfoEntry.Children)
                {
                    AttributeEntry attributeEntry = DebugInfoEntryOrChildAttributeEntry(child, attribute, childDepth - 1);
                    if (attributeEntry != null)
                    {
                        return attributeEntry;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Builds the code-to-offset map for one abbreviation table. Each offset points at the
        /// entry's code, so callers re-read the code and then the tag.
        /// </summary>
        Dictionary<UInt32, UInt32> CategorizeAbbrev(BinaryReader abbrevReader, UInt32 abbrevOffset)
        {
            Dictionary<UInt32, UInt32> abbrevLookup = new Dictionary<UInt32, UInt32>();
            abbrevReader.BaseStream.Seek(abbrevOffset, SeekOrigin.Begin);

            // The abbrev offset is the overall offset of the abbrev section and the 
            // individual entry offsets we're tracking... so we need to adjust our file offset
            // to be able to point to the real location of the abbrev data, since we extracted it
            // into its own memory stream.
            UInt32 realAbbrevOffset = abbrevOffset;
            while (abbrevReader.BaseStream.Position < abbrevReader.BaseStream.Length)
            {
                // A NULL here indicates end of CUx abbrev block
                if (abbrevReader.PeekChar() == 0)
                {
                    // A zero code ends this unit's abbreviation table. Tables of other units that
                    // follow are not read.
                    break;
                }

                UInt32 abbrevEntryIndex = (UInt32)ReadUnsignedLEB128(abbrevReader);
                // Maps the abbreviation code to the offset where its entry begins. A duplicate
                // code within one table makes Dictionary.Add throw ArgumentException.
                abbrevLookup.Add(abbrevEntryIndex, realAbbrevOffset);

                ReadUnsignedLEB128(abbrevReader);
                abbrevReader.ReadByte();

                byte attrib = abbrevReader.ReadByte();
                while (abbrevReader.BaseStream.Position < abbrevReader.BaseStream.Length && attrib != 0)
                {
                    attrib = abbrevReader.ReadByte();
                }
                // The loop above stops on the first zero byte, taken as the attribute half of the
                // closing 0,0 pair. This read consumes the form half. An entry with no attributes
                // hits the zero on the first read.
                attrib = abbrevReader.ReadByte();

                // After the terminator, the position is the start of the next entry. The stream
                // holds exactly .debug_abbrev, so positions are section offsets.
                realAbbrevOffset = (UInt32)abbrevReader.BaseStream.Position;
            }

            return abbrevLookup;
        }

        /// <summary>
        /// Builds the tree for one unit. Returns the root alone when its abbreviation has no
        /// children.
        /// </summary>
        private DebugInformationEntry ProcessCompilationUnitTag(BinaryReader binaryReader, BinaryReader abbrevReader, BinaryReader strReader, CompilationUnitHeader header, UInt32 compilationHeaderStart, UInt32 abbrevEntryIndex, Dictionary<UInt32, UInt32> abbrevLookup)
        {
            UInt32 depth = 0;

            // Start the stack and queue off with a root item (only seen while flattening the tree in the output)
            DebugInformationEntry rootEntry = new DebugInformationEntry();
            rootEntry.Tag = (UInt32)EntryTag.DW_TAG_compilation_unit;
            // The first entry starts right after the 11-byte header, so a header at section offset
            // 0x20 gives a root TagPosition of 0x2B, which matches how reference attributes are
            // resolved.
            rootEntry.TagPosition = (UInt32)((UInt64)compilationHeaderStart + (UInt64)Marshal.SizeOf(typeof(CompilationUnitHeader)));
            DwarfDump.DumpAbbrevStart(0, rootEntry.TagPosition, abbrevEntryIndex, rootEntry.Tag);

            // Read the child flag
            Boolean haveChildren = abbrevReader.ReadByte() == 1;

            // binaryReader must sit right after the root abbreviation code read in Parse, and
            // abbrevReader right after the children flag, or the attribute values are decoded from
            // the wrong bytes.
            rootEntry.Attributes = ProcessAttributes(binaryReader, abbrevReader, strReader, header, compilationHeaderStart);

            // If we don't have children, we're done and can return the root entry for this compilation unit
            if (haveChildren == false)
            {
                return rootEntry;
            }

            // The stack holds the chain of open parents, and new entries always attach to its top.
            Stack<DebugInformationEntry> entryStack = new Stack<DebugInformationEntry>();

            // Fetch the child entries
            rootEntry.Children = new List<DebugInformationEntry>();

            entryStack.Push(rootEntry);

            depth++;
            // Stops once the bytes consumed since the header reach the unit length plus 4. For a
            // header at section offset 0x20 with a size of 0x50, reading stops at section offset
            // 0x74.
            while (binaryReader.BaseStream.Position - ((Int64)compilationHeaderStart + debugInfoStart) < (Int64)(header.CompilationUnitSize + 4))
            {
                DebugInformationEntry dwarfDebugInformationEntry = new DebugInformationEntry();
                // The position is made relative to .debug_info so it matches the reference values
                // built in ProcessAttributes and used as keys in debugEntryLookup.
                dwarfDebugInformationEntry.TagPosition = (UInt32)(binaryReader.BaseStream.Position - debugInfoStart);

                // Zero indicates end of this subgraph  (child lists and peer lists are zero terminated).  
                // We just ate two zeros (one to end the DW_TAG_compile_unit child list, and one to end the sibling list), 
                // so we unwind to the end before stopping.  Also, if we get to the end of the CU's length, we stop as well.
                abbrevEntryIndex = (UInt32)ReadUnsignedLEB128(binaryReader);
                if (abbrevEntryIndex == 0)
                {
                    // A zero with only the root left on the stack closes the unit's top-level
                    // list, so reading stops here.
                    if (entryStack.Count <= 1)
                    {
                        break;
                    }
                    // A zero code closes the current child list, so later entries attach to the
                    // enclosing parent.
                    depth--;
                    // Undo the effects of our last tag and look for the closing lines of the tags we've been reading
                    entryStack.Pop();
                    continue;
                }

                // But other DW_TAG contents are nestable
                abbrevReader.BaseStream.Seek(LookupAbbrevOffset(abbrevLookup, abbrevEntryIndex), SeekOrigin.Begin);
                // Skips the code at the abbreviation entry's start, since the lookup points at the
                // code, not the tag.
                ReadUnsignedLEB128(abbrevReader);
                dwarfDebugInformationEntry.Tag = (UInt32)ReadUnsignedLEB128(abbrevReader);
                DwarfDump.DumpAbbrevStart(((uint)entryStack.Count), dwarfDebugInformationEntry.TagPosition, abbrevEntryIndex, dwarfDebugInformationEntry.Tag);

                // Read the child flag
                haveChildren = abbrevReader.ReadByte() == 1;

                // Decode the attributes and forms for this entry
                dwarfDebugInformationEntry.Attributes = ProcessAttributes(binaryReader, abbrevReader, strReader, header, compilationHeaderStart);

                // Attach the entry to its parent
                entryStack.Peek().Children.Add(dwarfDebugInformationEntry);

                // Add child list to the stack as well
                if (haveChildren == true)
                {
                    // Only entries whose abbreviation says they have children get a list and are
                    // pushed. All following entries attach to this one until a zero code pops it.
                    depth++;
                    dwarfDebugInformationEntry.Children = new List<DebugInformationEntry>();

                    entryStack.Push(dwarfDebugInformationEntry);
                }
            }

            // Stack<T>.ToArray lists the top first, so the last element is the bottom of the
            // stack, which is the root entry. This is true even when the loop ends with open child
            // lists still pushed.
            return entryStack.ToArray()[entryStack.Count - 1];
        }

        /// <summary>
        /// Reads attribute and form pairs until the zero attribute. abbrevReader must sit right
        /// after the children flag.
        /// </summary>
        private AttributeCollection ProcessAttributes(BinaryReader binaryReader, BinaryReader abbrevReader, BinaryReader strReader, CompilationUnitHeader header, uint compilationHeaderStart)
        {
            AttributeCollection attributeCollection = new AttributeCollection();
            // Loop through the DW_TAG block, fetching the attributes
            // for this part of the AST as we go
            for (UInt32 attrib = (UInt32)ReadUnsignedLEB128(abbrevReader); attrib != 0 && abbrevReader.BaseStream.Position < abbrevReader.BaseStream.Length; attrib = (UInt32)ReadUnsignedLEB128(abbrevReader))
            {
                // The form is read as a single byte, so only forms below 0x80 decode correctly.
                UInt32 readType = abbrevReader.ReadByte();
                // Position is taken before reading the value, for the dump offset.
                UInt32 attribPosition = (UInt32)binaryReader.BaseStream.Position;
                AttributeEntry attributeEntry = null;

                // Decode the value for this attribute entry based on its indicted AttributeForm format
                switch ((AttributeForm)readType)
                {
                    case AttributeForm.DW_FORM_data8:
                    case AttributeForm.DW_FORM_ref8:
                        attributeEntry = new AttributeEntry(attrib, this.ReadUint<UInt64>(binaryReader));
                        break;

                    case AttributeForm.DW_FORM_data1:
                    case AttributeForm.DW_FORM_flag:
                        attributeEntry = new AttributeEntry(attrib, this.ReadUint<byte>(binaryReader));
                        break;

                    case AttributeForm.DW_FORM_data2:
                        attributeEntry = new AttributeEntry(attrib, this.ReadUint<UInt16>(binaryReader));
                        break;

                    case AttributeForm.DW_FORM_data4:
                    case AttributeForm.DW_FORM_sec_offset:
                        attributeEntry = new AttributeEntry(attrib, this.ReadUint<UInt32>(binaryReader));
                        break;

                    case AttributeForm.DW_FORM_addr:
                        // Addresses are read at the unit's address size and then truncated to 32
                        // bits.
                        attributeEntry = new AttributeEntry(attrib, (UInt32)ReadAddress(binaryReader, header), AttributeEntry.Type.Address);
                        break;

                    case AttributeForm.DW_FORM_udata:
                        // udata and sdata values are kept as 32 bits.
                        attributeEntry = new AttributeEntry(attrib, (UInt32)ReadUnsignedLEB128(binaryReader));
                        break;

                    case AttributeForm.DW_FORM_sdata:
                        attributeEntry = new AttributeEntry(attrib, (UInt32)ReadSignedLEB128(binaryReader));
                        break;

                    case AttributeForm.DW_FORM_string:
                        attributeEntry = new AttributeEntry(attrib, Utilities.ReadString(binaryReader));
                        break;

                    case AttributeForm.DW_FORM_strp:
                        // The 4-byte value is an offset into the in-memory copy of .debug_str.
                        if (strReader != null)
                        {
                            strReader.BaseStream.Seek(this.ReadUint<UInt32>(binaryReader), SeekOrigin.Begin);
                            attributeEntry = new AttributeEntry(attrib, Utilities.ReadString(strReader));
                        }
                        break;

                    case AttributeForm.DW_FORM_block1:
                        // block1 has a one-byte length, so at most 255 bytes follow.
                        attributeEntry = new AttributeEntry(attrib, binaryReader.ReadBytes(binaryReader.ReadByte()));
                        break;

                    case AttributeForm.DW_FORM_block2:
                        attributeEntry = new AttributeEntry(attrib, binaryReader.ReadBytes(this.ReadUint<UInt16>(binaryReader)));
                        break;

                    case AttributeForm.DW_FORM_block4:
                        attributeEntry = new AttributeEntry(attrib, ReadBlock(binaryReader, this.ReadUint<UInt32>(binaryReader)));
                        break;

                    case AttributeForm.DW_FORM_block:
                    case AttributeForm.DW_FORM_exprloc:
                        attributeEntry = new AttributeEntry(attrib, ReadBlock(binaryReader, ReadUnsignedLEB128(binaryReader)));
                        break;

                    case AttributeForm.DW_FORM_ref1:
                        // ref1, ref2 and ref4 are relative to the unit header. Adding the header's
                        // section offset makes them comparable to TagPosition.
                        attributeEntry = new AttributeEntry(attrib, compilationHeaderStart + this.ReadUint<byte>(binaryReader), AttributeEntry.Type.Reference);
                        break;

                    case AttributeForm.DW_FORM_ref2:
                        attributeEntry = new AttributeEntry(attrib, compilationHeaderStart + this.ReadUint<UInt16>(binaryReader), AttributeEntry.Type.Reference);
                        break;

                    case AttributeForm.DW_FORM_ref4:
                        attributeEntry = new AttributeEntry(attrib, compilationHeaderStart + this.ReadUint<UInt32>(binaryReader), AttributeEntry.Type.Reference);
                        break;

                    case AttributeForm.DW_FORM_ref_addr:
                        // ref_addr is read with the unit's address size and taken as an offset
                        // already relative to .debug_info, so no header offset is added.
                        attributeEntry = new AttributeEntry(attrib, (UInt32)ReadAddress(binaryReader, header), AttributeEntry.Type.Reference);
                        break;

                    case AttributeForm.DW_FORM_flag_present:
                        // flag_present has no data bytes, and its presence alone means true.
                        attributeEntry = new AttributeEntry(attrib, 1UL);
                        break;

                    default:
                        // An unknown form aborts the parse, since its length cannot be skipped.
                        throw new ApplicationException(String.Format("DwarfReaderV2::ProcessAttributes: Unhandled AttributeForm: {0}", readType));
                }

                // Once we've decoded and created an attribute entry, we'll add it to the attribute list
                if (attributeEntry != null)
                {
                    // The dump offset is relative to .debug_info.
                    DwarfDump.DumpAttribute(attributeEntry, (UInt32)((Int64)attribPosition - debugInfoStart));

                    attributeCollection.Attributes.Add(attributeEntry);
                    attributeEntry = null;
                }
            }
            // Final read after end of attribute list from the abbrev reader
            abbrevReader.ReadByte();

            return attributeCollection;
        }

        private static byte[] ReadBlock(BinaryReader binaryReader, UInt64 length)
        {
            // Checks the length against the bytes left in the stream so a corrupt length fails
            // with a clear message instead of a short read.
            Int64 remaining = Math.Max(0L, binaryReader.BaseStream.Length - binaryReader.BaseStream.Position);
            if (length > (UInt64)remaining)
            {
                throw new ApplicationException(String.Format("Block length ({0}) exceeds the remaining data ({1})", length, remaining));
            }
            return binaryReader.ReadBytes((int)length);
        }

        /// <summary>
        /// Throws for a code that the unit's abbreviation table does not define.
        /// </summary>
        private static UInt32 LookupAbbrevOffset(Dictionary<UInt32, UInt32> abbrevLookup, UInt32 abbrevEntryIndex)
        {
            UInt32 offset;
            if (!abbrevLookup.TryGetValue(abbrevEntryIndex, out offset))
            {
                throw new ApplicationException(String.Format("Unknown abbreviation index ({0})", abbrevEntryIndex));
            }
            return offset;
        }

        /// <summary>
        /// Seven bits per byte, lowest group first, and a set high bit means more follow. Bytes E5
        /// 8E 26 give 0x65 + (0x0E &lt;&lt; 7) + (0x26 &lt;&lt; 14) = 624485.
        /// </summary>
        private UInt64 ReadUnsignedLEB128(BinaryReader binaryReader)
        {
            // parse LEB128 magic
            UInt64 result = 0;
            bool more = true;
            int shift = 0;

            while (more)
            {
                byte curbyte = binaryReader.ReadByte();

                result += (UInt64)(curbyte & 0x7f) << shift;

                shift += 7;
                // Running out of bytes mid-value throws EndOfStreamException.
                more = ((curbyte & 0x80) > 0);
            }

            return result;
        }

        private Int64 ReadSignedLEB128(BinaryReader binaryReader)
        {
            // parse LEB128 magic
            long result = 0;
            bool more = true;
            int shift = 0;
            byte curbyte = 0;

            while (more)
            {
                curbyte = binaryReader.ReadByte();

                result |= ((long)(curbyte & 0x7f)) << shift;

                shift += 7;
                more = !((curbyte & 0x80) == 0);
            }

            // Sign-extends when bit 6 of the last byte is set: the single byte 0x7F gives 127 |
            // -128 = -1.
            if ((shift < (Marshal.SizeOf(result) * 8)) && ((curbyte & 0x40) != 0))
            {
                result |= -(1L << shift);
            }

            return result;
        }

        /// <summary>
        /// T must be byte, UInt16, UInt32 or UInt64. The boxed result unboxes only to the matching
        /// unsigned type.
        /// </summary>
        private T ReadUint<T>(BinaryReader binaryReader)
        {
            T result;
            byte[] bytes = binaryReader.ReadBytes(Marshal.SizeOf(typeof(T)));

            // True when the file's byte order differs from the host's, for example a big-endian
            // file on a little-endian host, so the bytes are reversed.
            if (this.isBigEndian == BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            switch (Marshal.SizeOf(typeof(T)))
            {
                case 1:
                    // A short read leaves too few bytes, and BitConverter then throws.
                    result = (T)(object)bytes[0];
                    break;
                case 2:
                    result = (T)(object)BitConverter.ToUInt16(bytes, 0);
                    break;
                case 4:
                    result = (T)(object)BitConverter.ToUInt32(bytes, 0);
                    break;
                case 8:
                    result = (T)(object)BitConverter.ToUInt64(bytes, 0);
                    break;
                default:
                    throw new ApplicationException();
            }

            return result;
        }

        private UInt64 ReadAddress(BinaryReader binaryReader, CompilationUnitHeader header)
        {
            UInt64 address;
            // The width comes from the unit header. Sizes other than 1, 2, 4 or 8 throw.
            switch (header.TargetAddressSize)
            {
                case 1:
                    address = binaryReader.ReadByte();
                    break;

                case 2:
                    {
                        Byte[] data = binaryReader.ReadBytes(2);
                        if (this.isBigEndian == BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(data);
                        }
                        address = BitConverter.ToUInt16(data, 0);
                    }
                    break;

                case 4:
                    {
                        Byte[] data = binaryReader.ReadBytes(4);
                        if (this.isBigEndian == BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(data);
                        }
                        address = BitConverter.ToUInt32(data, 0);
                    }
                    break;

                case 8:
                    {
                        Byte[] data = binaryReader.ReadBytes(8);
                        if (this.isBigEndian == BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(data);
                        }
                        address = BitConverter.ToUInt64(data, 0);
                    }
                    break;

                default:
                    throw new ApplicationException(String.Format("Unable to process Target Address Size ({0})", header.TargetAddressSize));
            }
            return address;
        }

        #endregion // Implementation
    }
}
