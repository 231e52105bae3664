/*
 * Structure definition chosen for PIC_COFF_TYPE headers. A BitsInChar of 1 leaves member values
 * unchanged when they are added to an instance address.
 */
using System.Collections;

namespace Obtanix.ObjectFile.Coff.Pic
{
	internal class PicStructureDefinition:StructureDefinition
	{
	    public PicStructureDefinition(ArrayList members, int tagIndex, Builder[] builders)
			: base(members, tagIndex, builders)
		{
		}

	    public override int BitsInChar
	    {
	        get
	        {
	            return 1;
	        }
	    }
	}
}
