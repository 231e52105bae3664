namespace Obtanix.DataAccess
{
	/// <summary>
	/// A communication session with one device on a network.
	/// </summary>
	public interface ISession
	{
	}
}
