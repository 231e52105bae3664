/*
 * Declares a disposable contract for putting firmware on a device: a platform-ID check, a
 * compatibility test, and a load that reports state, login requests, failures and write progress
 * through delegates given to StartLoading.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.Firmware
{
	public interface IFirmwareLoader : IDisposable
	{
		bool StartedLoading { get; }

		/// <summary>
		/// Returns nothing, so the match result can only reach the caller through the two
		/// callbacks.
		/// </summary>
		void GetPlatformId(IFirmware firmware,
		                   INetwork network,
		                   ISession session,
		                   Action platformIdMatched,
		                   Action platformIdMismatched);

		void StartLoading(Action<string> firmwareLoadingStateChange,
		                  Action<byte[], ISession> requestSecurityLogInCredentials,
		                  Action<byte[], ISession> securityLoginFailed,
		                  Action<int> firmwareWrite,
		                  Action clearCachedDeviceNetworkId);
		bool IsCompatible(IFirmware firmware);
		void ContinueLoadWithSecurityLogin(string key);
		void SignalFailed(string failure);
		void PrepareForLoading(uint beginAddress, uint endAddress);
		void WriteSoftBoot(uint address, byte[] data, int byteCount);
		void StartSoftBoot();
		void Write(uint address, byte[] data, int byteCount);
		void FinishLoad();
	}
}
