/*
 * Holds struct definitions, keyed by tag index, and builds the struct instances that symbol table
 * entries describe. Build and BuildStructParam take only non-pointer struct entries with the right
 * storage class and at least one aux entry. If the tag's definition is already known, the instance
 * is built at once; otherwise the entry is queued. AddStructureDefinition then builds every queued
 * entry that was waiting on the tag it adds, so instances are emitted whichever order definitions
 * and uses arrive in.
 */
using System.Collections;
namespace Obtanix.ObjectFile.Coff
{
    /// <remarks>
    /// The structure instance builder maintains a list of undefined structure instances.
    /// </remarks>
    internal class StructureInstanceBuilder : Builder
    {
        public StructureInstanceBuilder(Builder[] builders)
        {
            InitBlock();
            _builders = builders;
        }

        /// <summary>
        /// Creates both collections; the constructor runs this before anything else, so Build never
        /// sees a null queue or table.
        /// </summary>
        private void InitBlock()
        {
            _undefinedStructureInstances = new ArrayList();
            _structureTags = new Hashtable();
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException if the same tag index is added twice. Each match
        /// is removed and then the scan breaks, because changing the ArrayList while enumerating it
        /// would invalidate the enumerator; the scan restarts until a full pass finds no match. For
        /// example, two queued entries with this tag take two building passes, plus a third pass
        /// that ends the loop.
        /// </summary>
        public void AddStructureDefinition(StructureDefinition structureDefinition, IObjectFileParserListener listener)
        {
            _structureTags.Add(structureDefinition.TagIndex, structureDefinition);
            bool done = true;
            do
            {
                done = true; 
                foreach (SymbolTableEntry entry in _undefinedStructureInstances)
                {
                    int tagToCompare = ((AuxTagEntry)entry.AuxillaryEntry).TagIndex;
                    if (tagToCompare == structureDefinition.TagIndex)
                    {
                        _undefinedStructureInstances.Remove(entry);
                        structureDefinition.Build(listener, entry.Name, entry.Value);
                        done = false;
                        break;
                    }
                    else
                    {
                        done = true;
                    }
                }
            } while (!done);
        }
        public override void Build(SymbolTableEntry entry, IObjectFileParserListener listener)
        {
            if (entry.Type.Pointer) return;
            if (!entry.Type.Struct) return;
            if ((!entry.StorageClass.External) && (!entry.StorageClass.Static)) return;
            if (entry.AuxillaryEntryCount == 0) return;
            // The aux entry must be an AuxTagEntry, or the cast throws InvalidCastException. The
            // Hashtable indexer returns null for an unknown tag, which sends the entry to the
            // queue.
            int tag = ((AuxTagEntry)entry.AuxillaryEntry).TagIndex;
            StructureDefinition structureDefinition = (StructureDefinition)_structureTags[tag];
            if (structureDefinition == null)
            {
                _undefinedStructureInstances.Add(entry);
                return;
            }
            structureDefinition.Build(listener, entry.Name, entry.Value);
        }
        /// <summary>
        /// Same as Build, except that entries whose storage class is member-of-struct are also
        /// accepted.
        /// </summary>
        public override void BuildStructParam(SymbolTableEntry entry, IObjectFileParserListener listener)
        {
            if (entry.Type.Pointer) return;
            if (!entry.Type.Struct) return;
            if ((!entry.StorageClass.External) && (!entry.StorageClass.Static) && (!entry.StorageClass.MemberOfStruct)) return;
            if (entry.AuxillaryEntryCount == 0) return;
            int tag = ((AuxTagEntry)entry.AuxillaryEntry).TagIndex;
            StructureDefinition structureDefinition = (StructureDefinition)_structureTags[tag];
            if (structureDefinition == null)
            {
                _undefinedStructureInstances.Add(entry);
                return;
            }
            structureDefinition.Build(listener, entry.Name, entry.Value);
        }
  
        private ArrayList _undefinedStructureInstances;
        private Hashtable _structureTags;
        Builder[] _builders;
    }
}
