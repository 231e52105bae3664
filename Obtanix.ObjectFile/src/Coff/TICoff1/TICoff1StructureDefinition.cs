/*
 * Structure definition for the TI COFF1 variant; it passes its arguments to the base unchanged and
 * reports 16 bits per char.
 */
using System.Collections;

namespace Obtanix.ObjectFile.Coff.TICoff1
{
	internal class TICoff1StructureDefinition : StructureDefinition
	{

		public TICoff1StructureDefinition(ArrayList members, int tagIndex, Builder[] builders)
			: base(members, tagIndex, builders)
		{
		}

		public override int BitsInChar
		{
			get { return 16; }
		}

	}
}
