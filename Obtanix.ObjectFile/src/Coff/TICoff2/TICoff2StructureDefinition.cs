using System.Collections;

namespace Obtanix.ObjectFile.Coff.TICoff2
{
	internal class TICoff2StructureDefinition : StructureDefinition
	{
		public TICoff2StructureDefinition(ArrayList members, int tagIndex, Builder[] builders)
			: base(members, tagIndex, builders)
		{
		}

		public override int BitsInChar
		{
			// The TI COFF2 targets address 16-bit words, so a char is 16 bits wide.
			get { return 16; }
		}
	}
}
