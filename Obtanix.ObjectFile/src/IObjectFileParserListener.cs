using System.Collections.Specialized;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile
{
	/// <summary>
	/// Told of every variable an object-file reader finds, with its address, type and initial
	/// value(s) as decimal text (null where the file holds no value).
	/// </summary>
	public interface IObjectFileParserListener
	{
		void OnArray(string name, uint address, IDataType type, int[] dimensionSizes, string[] initialValues);

		void OnDataItem(string name, uint address, IDataType type, string initialValue);

		void OnEnumeration(string name, string enumName, IDataType type, uint address, string initialValue);

		void OnEnumerationDefinition(string name, ListDictionary enumerations);

		void OnEventsStatusDefinition(EventStatusDescriptor eventStatusDescriptor, uint address);

		/// <summary>
		/// A one-dimensional array of characters, with one initial value per character.
		/// </summary>
		void OnPotentialString(string name, uint address, IDataType type, string[] characterInitialValues, int size);
	}
}
