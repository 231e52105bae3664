/*
 * Holds a structure's member entries and, for each instance, turns them into qualified child
 * entries passed to every builder's BuildStructParam. Create picks the subclass from the header's
 * VersionId, which fixes BitsInChar; unknown versions give null.
 */
using System.Collections;

namespace Obtanix.ObjectFile.Coff
{
	internal abstract class StructureDefinition
	{
	    protected StructureDefinition(ArrayList members, int tagIndex, Builder[] builders)
		{
			_members = members;
			_tagIndex = tagIndex;
            _builders = builders;
		}

	    public int TagIndex
	    {
	        get
	        {
	            return _tagIndex;
	        }
	    }

	    /// <summary>
	    /// Divisor that turns a member's value into an address offset.
	    /// </summary>
	    public abstract int BitsInChar { get; }

	    public void Build(IObjectFileParserListener listener, string structInstanceName, uint structInstanceAddress)
        {
            foreach (SymbolTableEntry memberEntry in _members)
            {
                SymbolTableEntry childEntry = (SymbolTableEntry)memberEntry.Copy;
                // For example, parent main..c. and instance s give main..c.s. as the new prefix.
                childEntry.ParentName = (childEntry.ParentName + structInstanceName) + ".";
                // The member value is divided by BitsInChar in ulong arithmetic and added to the
                // instance address. For example, BitsInChar 8, value 16 and instance 0x100 give
                // 0x102.
                childEntry.Value = (uint)((ulong)structInstanceAddress + (ulong)childEntry.Value / (ulong)BitsInChar);
                for (int builderIndex = 0; builderIndex < _builders.Length; builderIndex++)
                {
                    _builders[builderIndex].BuildStructParam(childEntry, listener);
                }
            }
        }

		public static StructureDefinition Create(CoffFileHeader header, ArrayList members, int tagIndex, Builder[] builders)
		{
		    switch (header.VersionId)
		    {
		        case CoffFileHeader.TI_COFF_1_TYPE:
		            return new TICoff1.TICoff1StructureDefinition(members, tagIndex, builders);
                case CoffFileHeader.TI_COFF_2_TYPE:
                    return new TICoff2.TICoff2StructureDefinition(members, tagIndex, builders);
                case CoffFileHeader.PIC_COFF_TYPE:
                    return new Pic.PicStructureDefinition(members, tagIndex, builders);
                default:
                    return null;
            }
		}

		private ArrayList _members;
		private readonly int _tagIndex;
		private readonly Builder[] _builders;
	}
}
