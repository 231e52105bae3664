namespace Obtanix.DataAccess
{
	/// <summary>
	/// The device network a firmware loader talks over.
	/// </summary>
	public interface INetwork
	{
	}
}
