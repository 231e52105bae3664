namespace Obtanix.ObjectFile
{
	/// <summary>
	/// The type of a variable found in an object file.
	/// </summary>
	public interface IDataType
	{
		/// <summary>
		/// The address of one element of an array of this type, in the target's address units.
		/// </summary>
		uint CalculateArrayAddress(long arrayAddress, int[] arrayElementIndices, int[] dimensionSizes);
	}
}
