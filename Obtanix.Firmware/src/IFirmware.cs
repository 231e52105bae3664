namespace Obtanix.Firmware
{
	/// <summary>
	/// A firmware image that an IFirmwareLoader can check and load.
	/// </summary>
	public interface IFirmware
	{
	}
}
