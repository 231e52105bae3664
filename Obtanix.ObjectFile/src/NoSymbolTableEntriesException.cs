/*
 * IOException subtype that adds only the standard parameterless and message constructors.
 */
using System.IO;

namespace Obtanix.ObjectFile
{
	class NoSymbolTableEntriesException : IOException
	{
		public NoSymbolTableEntriesException():base()
		{
		}

		public NoSymbolTableEntriesException(string s)
			: base(s)
		{
		}
	}
}
