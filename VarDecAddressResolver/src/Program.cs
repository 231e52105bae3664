/*
 * Reads a VarDec description file and an ELF-derived document, works out each VarDec's online
 * address from its symbol path, and, for addresses inside paired sections, derives an offline
 * address before saving the updated file. Main reads command-line switches into the static
 * Options, loads both inputs, and builds offset ranges from the initialised-RAM section pairs. It
 * then splits each VarDec symbol into a base name, an optional bracketed index and a dot-separated
 * field path, and finds the base name among the compilation-unit variables. The address is walked
 * through array indexing (ArrayNotationHandler, CalculatePositionOffsetInArray), struct members
 * (StructureAddress) and typedef chains (AddressFollowingTypedef), with element sizes from
 * SizeInBytesFollowingTypedef and StructureSizeInBytes. Failed VarDecs are collected and skipped
 * when offline addresses are set, and writable VarDecs that share an online address are reported
 * before the document is saved.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using LorlaVex.TDB.DataModel;
using LorlaVex.Elf.DataModel;

namespace LorlaVex
{
    /// <summary>
    /// Every member is static; the switch handlers write into the static Options, and Main reads
    /// those values only after parser.Parse() returns.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Exit code 1 means a missing input file, missing ELF sections or a section size mismatch,
        /// and 2 means an input failed to load. An address that does not fit in 32 bits throws an
        /// ApplicationException that nothing catches, so the run ends without saving.
        /// </summary>
        static void Main(string[] args)
        {
            // Rewriting the "=" form into the space-separated form lets both spellings reach the
            // same switch. Replace is case-sensitive, so only the exact text "-InitialisedRAM=" is
            // rewritten.
            string commandLine = System.Environment.CommandLine.Replace("-InitialisedRAM=", "-InitialisedRAM ");

            CommandLineParser parser = new CommandLineParser(commandLine);
            parser.CaseInsensitive = true;


            // The -i value is the VarDec source that is loaded and later saved, -e is the ELF
            // document used for every address lookup, and -o is the optional output path.
            parser.AddSwitch("i", delegate(string @switch, string value)
            {
                Options.SourcePath = value;
            });

            parser.AddSwitch("e", delegate(string @switch, string value)
            {
                Options.ElfPath = value;
            });

            parser.AddSwitch("o", delegate(string @switch, string value)
            {
                Options.OutputPath = value;
            });

            // This switch goes through a named handler because it takes an array of values, an
            // online section name and an offline one; each accepted occurrence adds one pair to
            // Options.InitializedRamSections.
            parser.AddSwitch("InitialisedRAM", InitialisedRamSwitch);

            parser.Parse();

            // Both paths are checked before anything is loaded, and usage is printed before the
            // error line; an empty path shows as a blank name in the message.
            if (string.IsNullOrEmpty(Options.SourcePath) || !File.Exists(Options.SourcePath))
            {
                ShowUsage();
                Console.Error.WriteLine("ERROR: {0} does not exist.", Options.SourcePath);
                Environment.ExitCode = 1;
                return;
            }

            if (string.IsNullOrEmpty(Options.ElfPath) || !File.Exists(Options.ElfPath))
            {
                ShowUsage();
                Console.Error.WriteLine("ERROR: {0} does not exist.", Options.ElfPath);
                Environment.ExitCode = 1;
                return;
            }

            MotoTuneDll tdbDocument;
            LorlaVex.Elf.DataModel.Document elfDocument;
            
            // Any exception from either loader is reduced to its message, and exit code 2 keeps
            // load failures apart from argument errors.
            try
            {
                tdbDocument = MotoTuneDll.Load(Options.SourcePath);
                elfDocument = LorlaVex.Elf.DataModel.Document.Load(Options.ElfPath);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ERROR: Could not load input files.");
                Console.Error.WriteLine(ex.Message);
                
                Environment.ExitCode = 2;
                return;
            }

            // Sections are needed only when RAM pairs were given; the guard matters because
            // Array.Find below throws ArgumentNullException on a null array.
            if (Options.InitializedRamSections.Count > 0 && (elfDocument.Sections == null || elfDocument.Sections.Length == 0))
            {
                Console.Error.WriteLine("ERROR: Elf Document Sections are missing.");
                Environment.ExitCode = 1;
                return;
            }

            // An empty array lets Array.FindAll run over the units. With no units at all, every
            // VarDec either takes its global-symbol address or fails.
            if (elfDocument.CompilationUnits == null)
            {
                elfDocument.CompilationUnits = new LorlaVex.Elf.DataModel.CompilationUnit[0];
            }

            //we want to check definidion for some sections that describe .data sections in RAM along with their flash mirrors
            List<OnlineToOfflineAddressOffset> ramSectionOffsets = new List<OnlineToOfflineAddressOffset>();
            // A pair is skipped silently when either section name is absent. Sizes must match so
            // that every byte of the online range has a counterpart, and pairs at the same address
            // add no range because their offset would be zero.
            foreach (var item in Options.InitializedRamSections)
            {
                Elf.DataModel.Section offlineSection = Array.Find(elfDocument.Sections, section => section.Name == item.OfflineSectionName);
                Elf.DataModel.Section onlineSection = Array.Find(elfDocument.Sections, section => section.Name == item.OnlineSectionName);
                if (offlineSection != null && onlineSection != null)
                {
                    if (offlineSection.Size != onlineSection.Size)
                    {
                        Console.Error.WriteLine("ERROR: Elf Document Sections sizes are different between {0} and {1}.", offlineSection.Name, onlineSection.Name);
                        Environment.ExitCode = 1;
                        return;
                    }

                    if (onlineSection.Address != offlineSection.Address)
                    {
                        // Example: online at 0x40000000 and offline at 0x8000, both of size 0x100,
                        // give Start 0x40000000, End 0x400000FF and Offset -(0x40000000 - 0x8000)
                        // = -0x3FFF8000.
                        OnlineToOfflineAddressOffset ramOffset = new OnlineToOfflineAddressOffset();
                        ramOffset.Start = onlineSection.Address;
                        ramOffset.End = onlineSection.Address + onlineSection.Size - 1;
                        // The difference is always taken larger minus smaller on the unsigned
                        // addresses, so it cannot wrap, and only then is the sign applied on the
                        // signed Offset.
                        if (onlineSection.Address > offlineSection.Address)
                        {
                            ramOffset.Offset = -((long)(onlineSection.Address - offlineSection.Address));
                        }
                        else
                        {
                            ramOffset.Offset = (long)(offlineSection.Address - onlineSection.Address);
                        }
                        ramSectionOffsets.Add(ramOffset);
                    }
                }
            }

            // Holds VarDecs whose address could not be resolved; they are excluded later from the
            // offline-address step.
            List<VarDec> failedVardecs = new List<VarDec>();
            foreach (VarDec vard in tdbDocument.VarDecs)
            {
                // When Struct is set it carries the whole access path, for example
                // "cfg.limits[2].max", and it takes priority over Name.
                string symbol = string.IsNullOrEmpty(vard.Struct) ? vard.Name : vard.Struct;
                #region Symbol Decoder
                // "cfg.limits[2].max" becomes ["cfg", "limits[2]", "max"]. Only the first part is
                // split on brackets here; indices on later parts are handled inside
                // StructureAddress.
                List<string> symbolParts = symbol.Contains(".") ? new List<string>(symbol.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                                                                : new List<string>(new string[] { symbol });
                // "tbl[3]" splits to ["tbl", "3"], giving baseSymbol "tbl" and
                // bracketedIndexNotation "3". "tbl[1][2]" gives three entries, and only the first
                // index is kept in bracketedIndexNotation.
                string[] splitSymbolParts = symbolParts[0].Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                string baseSymbol = splitSymbolParts[0];
                string bracketedIndexNotation = splitSymbolParts.Length > 1 ? splitSymbolParts[1] : String.Empty;

                // A length above 3 means three or more indices. Two indices pass this check and
                // are left to ArrayNotationHandler, which accepts only [0][0].
                if (splitSymbolParts.Length > 3)
                {
                    Console.WriteLine("VarDec address calculation for multi-dimensioned arrays not supported: {0}, {1} ", vard.Name, vard.Struct);
                    failedVardecs.Add(vard);
                    continue;
                }
                #endregion
                // look up the variable in globals to ensure it exists
                if (!elfDocument.GlobalSymbolDictionary.ContainsKey(baseSymbol))
                {
                    Console.WriteLine("VarDec {0} not found in ELF", vard.Name);
                    failedVardecs.Add(vard);
                    continue;
                }

                // elfVariables and varCompilationUnits stay index-aligned, because Array.Find
                // stops at the first matching variable in a unit. Each matching unit therefore
                // adds exactly one variable, in the order FindAll visits the units, and
                // elfVariables[i] belongs to varCompilationUnits[i].
                List<Variable> elfVariables = new List<Variable>();

                // look up the variable by name in each compilation unit
                CompilationUnit[] varCompilationUnits = Array.FindAll(elfDocument.CompilationUnits, cu => cu.Variables != null
                    && (Array.Find(cu.Variables, var =>
                    {
                        if (var.Name == baseSymbol)
                        {
                            // Collect all vars with this name
                            elfVariables.Add(var);
                            return true;
                        }
                        else
                            return false;

                    }) != null));

                // if no compilation unit holds the variable, a plain symbol
                // falls back to its global symbol address
                if (varCompilationUnits == null || varCompilationUnits.Length == 0 || elfVariables.Count == 0)
                {
                    // symbolParts counts only dot-separated parts, so an indexed plain name such
                    // as "arr[3]" also lands here and receives the base global address with no
                    // index offset applied.
                    if (symbolParts.Count == 1)
                    {
                         // The address is cast to uint below, so anything wider than 32 bits is
                         // rejected rather than truncated.
                         if (elfDocument.GlobalSymbolDictionary[baseSymbol].Address > 0xFFFFFFFF)
                            throw new ApplicationException(string.Format("Cannot assign parameter {0} address of {1} as it is greater than 32 bits.", vard.Name, elfDocument.GlobalSymbolDictionary[baseSymbol].Address));

                        vard.OnlineAddress = (uint)(elfDocument.GlobalSymbolDictionary[baseSymbol].Address & 0xFFFFFFFF);
                    }
                    else
                    {
                        Console.WriteLine("VarDec {0} not found in ELF//CompilationUnit//Variable[@Name = '{1}']", vard.Name, baseSymbol);
                        failedVardecs.Add(vard);
                    }
                }
                else
                {
                    // address stays null until one unit yields a result, and the loop condition
                    // then stops at that first success. Messages from earlier units are collected
                    // and printed only if the VarDec fails as a whole.
                    ulong? address = null;
                    {
                        List<string> ErrMessageList = new List<string>();
                        for (int i = 0; i < varCompilationUnits.Length && (!address.HasValue); i++)
                        {
                            // A variable without a type cannot be walked, so that unit is skipped
                            // and the next unit holding the same name is tried.
                            if (elfVariables[i].TypeReference == null)
                            {
                                ErrMessageList.Add(string.Format("ERROR: VarDec {0} had a missing TypeReference in ELF//CompilationUnit[@Name = '{1}']//Variable[@Name = '{2}']", vard.Name, varCompilationUnits[i].Name, baseSymbol));
                                continue;
                            }

                            // StructureAddress removes parts from the list it receives as it
                            // descends, so each unit gets a fresh copy of the full path and
                            // symbolParts itself stays untouched.
                            List<string> localStructParts = new List<string>(symbolParts);
                            // A unit variable with no Address of its own takes the address of the
                            // global symbol of the same name.
                            ulong workingAddress = elfVariables[i].Address ?? elfDocument.GlobalSymbolDictionary[baseSymbol].Address;
                            TypeReference vardecType = elfVariables[i].TypeReference;

                            // The index is applied only when the variable's type carries an
                            // ArrayModifier. Otherwise the index is ignored and workingAddress
                            // stays at the variable's start.
                            if (vardecType.TypeModifiers != null && !string.IsNullOrEmpty(bracketedIndexNotation))
                            {
                                Elf.DataModel.TypeModifier modifier = Array.Find(
                                    vardecType.TypeModifiers, typeModifier => typeModifier is LorlaVex.Elf.DataModel.ArrayModifier);
                                if (modifier != null)
                                {
                                    try
                                    {
                                        // The variable's own SizeInBytes is passed as the total
                                        // array size; when absent, CalculatePositionOffsetInArray
                                        // looks for a size on the modifier or on the element type.
                                        ulong? includingArraySize = null;
                                        if (elfVariables[i].SizeInBytesSpecified)
                                            includingArraySize = elfVariables[i].SizeInBytes;
                                        workingAddress = ArrayNotationHandler(vardecType, symbolParts[0], workingAddress, includingArraySize, varCompilationUnits[i]);
                                    }
                                    catch (ApplicationException ex)
                                    {
                                        // An ApplicationException already names the precise
                                        // problem, such as an unknown enumerator, so only the
                                        // VarDec prefix is added.
                                        ErrMessageList.Add(String.Format("ERROR: VarDec {0}: ", vard.Name) + ex.Message);
                                        continue;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any other exception is wrapped in a general dimension
                                        // message, with its own and its inner message appended
                                        // when they are non-empty.
                                        StringBuilder msgBuilder = new StringBuilder();

                                        msgBuilder.AppendFormat(
                                             "ERROR: In Compilation Unit {0}, VarDec {1} is located in array {2}, but the array dimensions could not be extracted from ELF content.",
                                             varCompilationUnits[i].Name, vard.Name, baseSymbol);

                                        if (!string.IsNullOrEmpty(ex.Message) || (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message)))
                                        {
                                            msgBuilder.AppendLine();
                                            msgBuilder.AppendLine("AdditionalInformation:");
                                            if (!string.IsNullOrEmpty(ex.Message))
                                                msgBuilder.AppendLine(ex.Message);
                                            if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                                                msgBuilder.AppendLine(ex.InnerException.Message);
                                        }

                                        ErrMessageList.Add(msgBuilder.ToString());
                                        continue;
                                    }
                                }
                            }

                            // Every case ends with continue, which moves the for loop to its next
                            // unit, so the code after the switch runs only for namespaces that
                            // none of the cases names.
                            switch (vardecType.Namespace)
                            {
                                case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Fundamental:
                                case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Enumeration:
                                    // A scalar (fundamental or enumeration) is addressed whole, so any trailing field
                                    // path is an error.
                                    if (localStructParts.Count == 1)
                                    {
                                        address = workingAddress;
                                        continue;
                                    }
                                    else
                                    {
                                        ErrMessageList.Add(String.Format("ERROR: VarDec {0} type error in ELF//CompilationUnit[@Name = '{1}']//Variable[@Name = '{2}'][1]", vard.Name, varCompilationUnits[i].Name, baseSymbol));
                                        continue;
                                    }
                                case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Subroutine:
                                    ErrMessageList.Add(String.Format("ERROR: VarDec {0} invalid function pointer type in ELF//CompilationUnit[@Name = '{1}']//Variable[@Name = '{2}'][1]", vard.Name, varCompilationUnits[i].Name, baseSymbol));
                                    continue;
                                case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Union:
                                    ErrMessageList.Add(String.Format("ERROR: VarDec {0} invalid union type in ELF//CompilationUnit[@Name = '{1}']//Variable[@Name = '{2}'][1]", vard.Name, varCompilationUnits[i].Name, baseSymbol));
                                    continue;
                                case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Struct:
                                    // For a whole struct the address is set first.
                                    // StructureAddress then gets an empty path, throws
                                    // ArgumentException, and that exception only adds an unprinted
                                    // message while the address already set is kept.
                                    if (symbolParts.Count == 1)
                                        address = workingAddress;
                                    try
                                    {
                                        // Dropping the base name leaves just the field path; for
                                        // example ["cfg", "gain"] becomes ["gain"].
                                        localStructParts.RemoveAt(0);
                                        address = StructureAddress(workingAddress, localStructParts, vardecType, varCompilationUnits[i], elfDocument);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrMessageList.Add(String.Format("VarDec {0} unable to compute address in ELF//CompilationUnit[@Name = '{1}']//Variable[@Name = '{2}']{3}",
                                            vard.Name,
                                            varCompilationUnits[i].Name,
                                            baseSymbol,
                                            (ex.Message.Length > 0) ? "\n....Aditional: " + ex.ToString() : ""));
                                    }
                                    continue;
                                case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.TypeDefinition:
                                    try
                                    {
                                        // With an empty remaining path, AddressFollowingTypedef
                                        // returns workingAddress for typedefs that end in a scalar
                                        // or a struct, so a plain typedef'd variable resolves to
                                        // its start.
                                        localStructParts.RemoveAt(0);

                                        address = AddressFollowingTypedef(workingAddress, localStructParts, vardecType, varCompilationUnits[i], elfDocument);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrMessageList.Add(String.Format("VarDec {0} unable follow type and compute address in ELF//CompilationUnit[@Name = '{1}']//Variable[@Name = '{2}']{3}",
                                            vard.Name,
                                            varCompilationUnits[i].Name,
                                            baseSymbol,
                                            (ex.Message.Length > 0) ? "\n....Aditional: " + ex.ToString() : ""));
                                    }
                                    continue;
                            }

                            // Reached only for a namespace no case handles. The VarDec is marked
                            // failed at once, even if a later unit resolves it.
                            ErrMessageList.Add(String.Format("ERROR: VarDec {0} unknown type {1} in ELF//CompilationUnit[@Name = '{2}']//Variable[@Name = '{3}'][1]", vard.Name, vardecType.Namespace.ToString(), varCompilationUnits[i].Name, baseSymbol));
                            failedVardecs.Add(vard);
                        }

                        // A resolved address wins even if earlier units only produced errors;
                        // those messages are dropped unprinted.
                        if (address.HasValue)
                        {
                            if (address.Value > 0xFFFFFFFF)
                                throw new ApplicationException(string.Format("Cannot assign parameter {0} an OnlineAddress of {1} as it is greater than 32 bits.", vard.Name, address.Value));

                            vard.OnlineAddress = (uint)(address.Value & 0xFFFFFFFF);
                        }
                        else if (symbolParts.Count == 1)
                        {
                            if (elfDocument.GlobalSymbolDictionary[baseSymbol].Address > 0xFFFFFFFF)
                                throw new ApplicationException(string.Format("Cannot assign parameter {0} an OnlineAddress of {1} as it is greater than 32 bits.", vard.Name, elfDocument.GlobalSymbolDictionary[baseSymbol].Address));

                            vard.OnlineAddress = (uint)(elfDocument.GlobalSymbolDictionary[baseSymbol].Address & 0xFFFFFFFF);
                        }
                        else
                        {
                            // Only a VarDec with a field path that no unit could resolve ends up
                            // here, and this is the only place the collected messages are printed.
                            failedVardecs.Add(vard);
                            ErrMessageList.ForEach(
                                (s) =>
                                {
                                    Console.WriteLine(s);
                                });
                            ErrMessageList.Clear();
                        }
                    }

                }
            }

            if (failedVardecs.Count > 0)
            {
                Console.WriteLine("Found {0} vardecs with errors", failedVardecs.Count);
            }

            // Set RAM variables to Flash for non-failed vardecs
            foreach (VarDec vard in tdbDocument.VarDecs)
            {
                // Failed VarDecs and those with Temp storage keep their OfflineAddress as loaded,
                // and so does any VarDec whose online address lies outside every range.
                if (!failedVardecs.Contains(vard) && vard.Storage != Storage.Temp)
                {
                    foreach (var ramSectionOffset in ramSectionOffsets)
                    {
                        // Detect RAM locations in pre-calculated offset ranges
                        if (vard.OnlineAddress >= ramSectionOffset.Start && vard.OnlineAddress <= ramSectionOffset.End)
                        {
                            ulong offsetAddress;
                            // Continuing the earlier example, online 0x40000010 with Offset
                            // -0x3FFF8000 gives 0x40000010 - 0x3FFF8000 = 0x8010.
                            if (ramSectionOffset.Offset < 0)
                            {
                                ulong absOffset = (ulong)(-ramSectionOffset.Offset);
                                // Subtracting a larger magnitude would wrap the unsigned result,
                                // so that case is rejected instead.
                                if (absOffset > vard.OnlineAddress)
                                    throw new ApplicationException(string.Format("Cannot compute the OfflineAddress for parameter {0}.  It has a negative offset of {1} which is larger than its online address {2}.", vard.Name, absOffset, vard.OnlineAddress));
                                offsetAddress = vard.OnlineAddress - absOffset;

                            }
                            else
                                offsetAddress = vard.OnlineAddress + (ulong)(ramSectionOffset.Offset);

                            // A positive offset can push the sum past 32 bits, which the uint
                            // OfflineAddress cannot hold.
                            if (offsetAddress > 0xFFFFFFFF)
                                throw new ApplicationException(string.Format("Cannot assign parameter {0} an OfflineAddress of {1} as it is greater than 32 bits.", vard.Name, offsetAddress));

                            vard.OfflineAddress = (uint)(offsetAddress & 0xFFFFFFFF);
                            break;
                        }
                    }
                }
            }

            // Only the first VarDec with each name is checked. checkAddresses maps each online
            // address to the VarDec that currently holds it.
            List<string> addressUpdatedVardecs = new List<string>();
            Dictionary<ulong, VarDec> checkAddresses = new Dictionary<ulong, VarDec>();
            foreach (VarDec vard in tdbDocument.VarDecs)
            {
                if (!addressUpdatedVardecs.Contains(vard.Name))
                {
                    addressUpdatedVardecs.Add(vard.Name);
                    if (checkAddresses.ContainsKey(vard.OnlineAddress))
                    {
                        string Access = checkAddresses[vard.OnlineAddress].Access;
                        // 'w' is looked for case-insensitively in Access. Two writable VarDecs at
                        // one address give only a console warning, and neither the exit code nor
                        // the saved data changes.
                        if (Access.ToLower().Contains("w") && vard.Access.ToLower().Contains("w"))
                        {
                            Console.WriteLine("Vardecs {0} and {1} share the same address of {2}", vard.Name, checkAddresses[vard.OnlineAddress].Name, vard.FormattedOnlineAddress);
                        }
                        else if (!Access.ToLower().Contains("w") && vard.Access.ToLower().Contains("w"))
                        {
                            checkAddresses[vard.OnlineAddress] = vard;
                        }
                    }
                    else
                    {
                        checkAddresses[vard.OnlineAddress] = vard;
                    }
                }
            }

            // Without -o, the source path gets a new extension; for example "params.xml" is saved
            // as "params.updated.xml".
            tdbDocument.Save(Options.OutputPath ?? Path.ChangeExtension(Options.SourcePath, ".updated.xml"));
        }

        /// <summary>
        /// Follows typedef chains in the given unit until a scalar or struct is reached, then
        /// applies any remaining field path. The typedef must exist in the same unit.
        /// </summary>
        private static ulong AddressFollowingTypedef(ulong baseAddress, List<string> structParts, TypeReference vardecType, 
            LorlaVex.Elf.DataModel.CompilationUnit compilationUnit, LorlaVex.Elf.DataModel.Document elfDocument)
        {
            // Without TypeDefs the name cannot be looked up at all, so the caller receives a
            // message naming the unit.
            if (compilationUnit.TypeDefs == null)
            {
                throw new ApplicationException(string.Format(
                        "Compilation Unit ({0}) has no TypeDefs in which to find {1}",
                            compilationUnit.Name, vardecType.Name));
            }

            TypeDefinition typeDef = Array.Find(compilationUnit.TypeDefs, def => def.Name == vardecType.Name);
            // A typedef adds no offset, so the same baseAddress and the same remaining field path
            // pass on to whatever the typedef names.
            switch (typeDef.TypeReference.Namespace)
            {
                case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Fundamental:
                case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Enumeration:
                    // A scalar target ends the walk; any field still left in the path cannot be
                    // applied to it.
                    if (structParts.Count == 0)
                        return baseAddress;
                    else
                        throw new ApplicationException(string.Format("More fields are required in {0}, but {1} has none", vardecType.Name, typeDef.Name));
                case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Subroutine:
                    throw new ApplicationException(string.Format("{0} is a function pointer field, looking up {1}", vardecType.Name, typeDef.Name));
                case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Union:
                    throw new ApplicationException(string.Format("{0} is a union field, looking up {1}", vardecType.Name, typeDef.Name));
                case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.TypeDefinition:
                    // Chains such as a typedef of a typedef recurse here until a scalar or a
                    // struct is reached.
                    return AddressFollowingTypedef(baseAddress, structParts, typeDef.TypeReference, compilationUnit, elfDocument);
                case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Struct:
                    // An empty path means the struct as a whole is wanted, so StructureAddress,
                    // which rejects an empty path, is called only when fields remain.
                    if (structParts.Count == 0)
                        return baseAddress;
                    else
                        return StructureAddress(baseAddress, structParts, typeDef.TypeReference, compilationUnit, elfDocument);
            }
            throw new ApplicationException("AddressFollowingTypedef:  Unexpected program execution path");
        }

        /// <summary>
        /// Returns the byte size of a type. It checks in order: the type's own size, a pointer
        /// modifier on the named typedef, the typedef's own size, and then the size reached through
        /// a further typedef or a struct.
        /// </summary>
        private static ulong SizeInBytesFollowingTypedef(TypeReference vardecType, LorlaVex.Elf.DataModel.CompilationUnit compilationUnit)
        {
            if (vardecType.SizeInBytesSpecified)
            {
                return vardecType.SizeInBytes;
            }
            else
            {
                if (compilationUnit.TypeDefs == null)
                {
                    throw new ApplicationException(string.Format(
                            "Compilation Unit ({0}) has no TypeDefs in which to find {1}",
                                compilationUnit.Name, vardecType.Name));
                }

                TypeDefinition typeDef = Array.Find(compilationUnit.TypeDefs, def => def.Name == vardecType.Name);
                // A pointer modifier means the typedef's value is a pointer, so its size is the
                // pointer's size, or 4 when the pointer gives none.
                if (typeDef.TypeReference.TypeModifiers != null)
                {
                    foreach (Elf.DataModel.TypeModifier typeModifier in typeDef.TypeReference.TypeModifiers)
                    {
                        if (typeModifier is Elf.DataModel.PointerModifier)
                        {
                            Elf.DataModel.PointerModifier pointer = typeModifier as Elf.DataModel.PointerModifier;
                            return pointer.SizeInBytesSpecified ? pointer.SizeInBytes : 4;
                        }
                    }
                }

                if (typeDef.TypeReference.SizeInBytesSpecified)
                {
                    return typeDef.TypeReference.SizeInBytes;
                }
                else
                {
                    // Only typedef and struct targets can still supply a size; any other namespace
                    // falls through to the exception below.
                    switch (typeDef.TypeReference.Namespace)
                    {
                        case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.TypeDefinition:
                            return SizeInBytesFollowingTypedef(typeDef.TypeReference, compilationUnit);

                        case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Struct:
                            return StructureSizeInBytes(typeDef.TypeReference, compilationUnit);
                    }
                }
            }

            throw new ApplicationException("SizeInBytesFollowingTypedef:  Unexpected program execution path");
        }

        /// <summary>
        /// Applies a bracketed index in symbolWithIndexNotation to workingAddress. A single index
        /// is turned into a byte offset by CalculatePositionOffsetInArray, and two indices are
        /// accepted only as [0][0], which maps to the unchanged address.
        /// </summary>
        private static ulong ArrayNotationHandler(TypeReference vardecType, string symbolWithIndexNotation, ulong workingAddress, 
                                                    ulong? arraySizeInBytesFromParent, LorlaVex.Elf.DataModel.CompilationUnit compilationUnit)
        {
            string[] splitSymbolParts = symbolWithIndexNotation.Split(new char[] { '[', ']' }, System.StringSplitOptions.RemoveEmptyEntries);
            string baseSymbol = splitSymbolParts[0];
            string bracketedIndexNotation = splitSymbolParts.Length > 1 ? splitSymbolParts[1] : String.Empty;

            if (splitSymbolParts.Length == 3)
            {
                ulong[] indices = new ulong[2] { ulong.MaxValue, ulong.MaxValue };
                for (int indexerPos = 1; indexerPos < 3; indexerPos++)
                {
                    try
                    {
                        // A numeric index is tried first; any parse exception falls back to
                        // looking the text up as an enumerator name across all enums of the unit.
                        indices[indexerPos - 1] = LorlaVex.Elf.DataModel.Utilities.ParseNumber(splitSymbolParts[indexerPos]);
                    }
                    catch (Exception)
                    {
                        ulong? enumeratorValue = null;
                        if (compilationUnit.Enums != null)
                            Array.Find(
                                compilationUnit.Enums,
                                @enum => @enum.Enumerators != null &&
                                    Array.Find(
                                        @enum.Enumerators,
                                        (enumerator) =>
                                        {
                                            // The first enumerator with this name, in the first
                                            // enum that holds one, supplies the index value.
                                            if (enumerator.Name == splitSymbolParts[indexerPos])
                                            {
                                                enumeratorValue = enumerator.Value;
                                                return true;
                                            }
                                            else
                                                return false;
                                        }
                                    ) != null
                            );

                        if (!enumeratorValue.HasValue)
                        {
                            throw new ApplicationException(string.Format(
                                     "In Compilation Unit {0}, while processing {1}[{2}], Enumeration {2} could not be found in ELF//CompilationUnit[@Name = '{0}']/Enums",
                                     compilationUnit.Name, baseSymbol, splitSymbolParts[indexerPos]));
                        }

                        indices[indexerPos - 1] = enumeratorValue.Value;
                    }
                }

                // Element [0][0] starts at the array's own address, so no sizes are needed; for
                // example "tbl[0][0]" returns workingAddress as it is.
                if (indices[0] == 0 && indices[1] == 0)
                    return workingAddress;
            }

            // Reached by two-index forms other than [0][0], such as "tbl[1][0]", which are
            // rejected.
            if (splitSymbolParts.Length > 2)
            {
                throw new ApplicationException(string.Format("VarDec address calculation for multi-dimensioned arrays not supported: {0} ",
                    symbolWithIndexNotation));
            }

            if (vardecType == null)
            {
                throw new ApplicationException(string.Format(
                         "In Compilation Unit ({0}), definition for {1} could not be found",
                         compilationUnit.Name, symbolWithIndexNotation));
            }

            // Without an ArrayModifier the index cannot be sized, so the address is returned
            // unchanged.
            if (vardecType.TypeModifiers != null && !string.IsNullOrEmpty(bracketedIndexNotation))
            {
                Elf.DataModel.TypeModifier modifier = Array.Find(
                    vardecType.TypeModifiers, typeModifier => typeModifier is LorlaVex.Elf.DataModel.ArrayModifier);

                if (modifier != null)
                {
                    return CalculatePositionOffsetInArray(baseSymbol, workingAddress, vardecType, bracketedIndexNotation, compilationUnit, arraySizeInBytesFromParent);
                }
            }

            return workingAddress;
        }

        /// <summary>
        /// Turns bracketedIndexNotation into a byte offset from workingAddress. When the total byte
        /// size is known, the element stride is that size divided by the element count; otherwise
        /// the element size comes from the type.
        /// </summary>
        private static ulong CalculatePositionOffsetInArray(string arrayName, ulong workingAddress, TypeReference arrayType, string bracketedIndexNotation, 
                                                            LorlaVex.Elf.DataModel.CompilationUnit compilationUnit, ulong? arraySizeInBytes)
        {
            // Total element count, multiplied across every dimension of every ArrayModifier on the
            // type.
            ulong arraySize = 1;

            bool failedToComputeDimensions = false;
            foreach (Elf.DataModel.TypeModifier typeModifier in arrayType.TypeModifiers)
            {
                if (failedToComputeDimensions)
                    break;

                if (typeModifier is Elf.DataModel.ArrayModifier)
                {
                    Elf.DataModel.ArrayModifier arrayModifier = typeModifier as Elf.DataModel.ArrayModifier;

                    // A total size passed in by the caller takes priority over the size on the
                    // first modifier that specifies one.
                    if (!arraySizeInBytes.HasValue && arrayModifier.SizeInBytesSpecified)
                    {
                        arraySizeInBytes = arrayModifier.SizeInBytes;
                    }

                    if (arrayModifier.Dimensions != null)
                    {
                        foreach (Elf.DataModel.DimensionInfo dim in arrayModifier.Dimensions)
                        {
                            ulong lowerBound = dim.LowerBoundSpecified ? dim.LowerBound : 0;
                            if (dim.UpperBoundSpecified)
                            {
                                // Without this check, (ulong.MaxValue - 0) + 1 would wrap to 0 in
                                // unchecked arithmetic and make the element count zero.
                                if( lowerBound == 0 && dim.UpperBound == ulong.MaxValue)
                                {
                                    failedToComputeDimensions = true;
                                    break;
                                }
                                // Each dimension holds upper - lower + 1 elements; for example
                                // bounds 0..9 give 10.
                                arraySize *= (dim.UpperBound - lowerBound) + 1;
                            }
                            else
                            {
                                failedToComputeDimensions = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (failedToComputeDimensions)
            {
               throw new ApplicationException(string.Format(
                     "In Compilation Unit {0}, while processing {1}[{2}], the array dimensions could not be extracted from ELF content.",
                     compilationUnit.Name, arrayName, bracketedIndexNotation));
            }

            ulong position = 0;
            try
            {
                // Number first, then enumerator name, the same way ArrayNotationHandler resolves
                // its two indices.
                position = LorlaVex.Elf.DataModel.Utilities.ParseNumber(bracketedIndexNotation);
            }
            catch(Exception)
            {
                ulong? enumeratorValue = null;
                if (compilationUnit.Enums != null)
                    Array.Find(
                        compilationUnit.Enums,
                        @enum => @enum.Enumerators != null &&
                            Array.Find(
                                @enum.Enumerators,
                                (enumerator) =>
                                {
                                    if (enumerator.Name == bracketedIndexNotation)
                                    {
                                        enumeratorValue = enumerator.Value;
                                        return true;
                                    }
                                    else
                                        return false;
                                }
                            ) != null
                    );

                if (!enumeratorValue.HasValue)
                {
                    throw new ApplicationException(string.Format(
                             "In Compilation Unit {0}, while processing {1}[{2}], Enumeration {2} could not be found in ELF//CompilationUnit[@Name = '{0}']/Enums",
                             compilationUnit.Name, arrayName, bracketedIndexNotation));
                }

                position = enumeratorValue.Value;
            }

            // Index 0 needs no size at all, so it works even when no element size can be found.
            if (position > 0)
            {
                if (!arraySizeInBytes.HasValue)
                {
                    ulong itemSize = SizeInBytesFollowingTypedef(arrayType, compilationUnit);
                    workingAddress += position * itemSize;
                }
                else
                    workingAddress += position * (arraySizeInBytes.Value / arraySize);
            }

            return workingAddress;
        }

        /// <summary>
        /// Looks up the struct named by the type in this unit and returns its declared size; a
        /// missing struct list, a missing struct or a missing size each throw an
        /// ApplicationException.
        /// </summary>
        private static ulong StructureSizeInBytes(TypeReference vardecType, LorlaVex.Elf.DataModel.CompilationUnit compilationUnit)
        {
            if (compilationUnit.Structs == null)
            {
                throw new ApplicationException(string.Format(
                        "Compilation Unit ({0}) has no structs in which to find {1}",
                            compilationUnit.Name, vardecType.Name));
            }

            LorlaVex.Elf.DataModel.Struct structure = Array.Find(compilationUnit.Structs, s => s.Name == vardecType.Name);
            if (structure == null)
            {
                throw new ApplicationException(string.Format(
                        "Compilation Unit ({0}) does not define the struct ({1})",
                            compilationUnit.Name, vardecType.Name));
            }

            if (!structure.SizeInBytesSpecified)
            {
                throw new ApplicationException(string.Format(
                        "Compilation Unit ({0}) defines the struct ({1}) but does not define SizeInBytes",
                            compilationUnit.Name, vardecType.Name));
            }

            return structure.SizeInBytes;
        }

        /// <summary>
        /// Resolves structParts[0] as a member of the struct named by vardecType, adds its offset
        /// and any index, then consumes that part and recurses through the member's type until the
        /// path is used up.
        /// </summary>
        private static ulong StructureAddress(ulong baseAddress, List<string> structParts, TypeReference vardecType, 
                                                LorlaVex.Elf.DataModel.CompilationUnit compilationUnit, Elf.DataModel.Document elfDocument)
        {

            // An empty path is rejected with ArgumentException; Main relies on this for
            // whole-struct VarDecs, where the address has already been set before the call.
            if (structParts == null || structParts.Count == 0 || string.IsNullOrEmpty(structParts[0]))
                throw new ArgumentException("ComputeStructureAddress: Invalid argument: structParts");

            if (compilationUnit.Structs == null)
            {
                throw new ApplicationException(string.Format(
                        "Compilation Unit ({0}) has no structs in which to find {1}", 
                            compilationUnit.Name, vardecType.Name));
            }

            LorlaVex.Elf.DataModel.Struct structure = Array.Find(compilationUnit.Structs, s => s.Name == vardecType.Name);
            if (structure == null)
            {
                throw new ApplicationException(string.Format(
                        "Compilation Unit ({0}) does not define the struct ({1})",
                            compilationUnit.Name, vardecType.Name));
            }

            if (structure.Members == null)
            {
                throw new ApplicationException(string.Format(
                        "Compilation Unit ({0}) defines the struct ({1}) with no members",
                            compilationUnit.Name, vardecType.Name));
            }

            // The member name is the text before any bracket, so "limits[2]" looks up "limits".
            string fieldName = structParts[0].Split(new char[] { '[', ']' })[0];
            LorlaVex.Elf.DataModel.Member member = Array.Find(structure.Members, m => m.Name == fieldName);

            if (member == null)
            {
                throw new ApplicationException(string.Format(
                        "Failed to find Member ({0}) in Struct ({1}) of Compilation Unit ({2})",
                            structParts[0],
                            structure.Name,
                            compilationUnit.Name));
            }

            if (!member.OffsetSpecified)
            {
                throw new ApplicationException(string.Format(
                        "Address computation of Member ({0}) in Struct ({1}) of Compilation Unit ({2}) not possible: missing Offset",
                            structParts[0],
                            structure.Name,
                            compilationUnit.Name));
            }

            // Member offsets are relative to the struct's start; for example a struct at 0x1000
            // with the member at offset 8 gives 0x1008.
            baseAddress += member.Offset;

            // A shorter fieldName means the part carried an index. No parent size is passed, so
            // the stride comes from the member's type.
            if (fieldName.Length < structParts[0].Length)
            {
                baseAddress = ArrayNotationHandler(member.TypeReference, structParts[0], baseAddress, null, compilationUnit);
            }

            if (structParts.Count == 1)
            {
                return baseAddress;
            }
            else
            {
                // Removing the part from the shared list is what moves the walk one level down;
                // for example ["limits[2]", "max"] becomes ["max"] for the member's type.
                structParts.RemoveAt(0);
                if (member.TypeReference == null)
                {
                    throw new ApplicationException(string.Format(
                        "Type of Member ({0}) in Struct ({1}) of Compilation Unit ({2}) is unspecified",
                            fieldName,
                            structure.Name,
                            compilationUnit.Name));
                }

                // Fields still remain at this point, so only struct and typedef members can
                // continue the walk.
                switch (member.TypeReference.Namespace)
                {
                    case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Fundamental:
                    case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Enumeration:
                    case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Subroutine:
                        throw new ApplicationException(string.Format(
                                "Member ({0}) in Struct ({1}) of Compilation Unit ({2}) cannot follow subfield {3}",
                                    fieldName,
                                    structure.Name,
                                    compilationUnit.Name,
                                    structParts[0]));
                    case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Struct:
                        return StructureAddress(baseAddress, structParts, member.TypeReference, compilationUnit, elfDocument);
                    case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.Union:
                        throw new ApplicationException(string.Format(
                            "Member ({0}) in Struct ({1}) of Compilation Unit ({2}) is a union",
                                fieldName,
                                structure.Name,
                                compilationUnit.Name));
                    case LorlaVex.Elf.DataModel.TypeReference.TypeNamespace.TypeDefinition:
                        return AddressFollowingTypedef(baseAddress, structParts, member.TypeReference, compilationUnit, elfDocument);
                }    
            }

            throw new ApplicationException("StructAddress: Unexpected program executon path");
        }

        /// <summary>
        /// Takes two values, the online section name first and the offline one second. Any other
        /// count prints an error but the run goes on without that pair.
        /// </summary>
        private static void InitialisedRamSwitch(string @switch, string[] value)
        {
            if (value != null && value.Length == 2)
            {
                Options.InitializedRamSections.Add(
                        new InitializedRam()
                            {
                                OnlineSectionName = value[0],
                                OfflineSectionName = value[1],
                            }
                    );
            }
            else
            {
                Console.Error.WriteLine("\nIncorrectly specified {0} switch\n", @switch);
            }
        }

        /// <summary>
        /// Usage text goes to standard output, while the error lines printed after it go to
        /// standard error.
        /// </summary>
        private static void ShowUsage()
        {
            Console.Write(Options.Help);
        }
    }
}
