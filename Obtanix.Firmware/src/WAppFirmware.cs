using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.Utility;

namespace Obtanix.Firmware
{
	/// <summary>
	/// The content of a .wapp application file: the SID identifier, the platform ids the
	/// application runs on, one soft-boot block and the application blocks. The serialized member
	/// names are part of the file format.
	/// </summary>
	[Serializable]
	public class WAppFirmware : IFirmware, ISerializable
	{
		/// <summary>
		/// A contiguous run of bytes that starts at Address.
		/// </summary>
		[Serializable]
		public struct DataBlock
		{
			readonly uint _address;
			readonly byte[] _data;

			public DataBlock(uint address, byte[] data)
			{
				_address = address;
				_data = data;
			}

			public uint Address
			{
				get
				{
					return _address;
				}
			}

			public byte[] Data
			{
				get
				{
					return _data;
				}
			}
		}

		readonly string _sidIdentifier;
		readonly string[] _platformIds;
		readonly DataBlock _softBootDataBlock;
		readonly DataBlock[] _applicationDataBlocks;

		public WAppFirmware(string sidIdentifier, IEnumerable<string> platformIds, DataBlock softBootBlock, DataBlock[] applicationBlocks)
		{
			_sidIdentifier = sidIdentifier;
			_platformIds = platformIds.ToArray();
			_softBootDataBlock = softBootBlock;
			_applicationDataBlocks = applicationBlocks;
		}

		protected WAppFirmware(SerializationInfo info, StreamingContext context)
		{
			_sidIdentifier = info.Get<string>("_sidIdentifier");
			_platformIds = info.Get<string[]>("_platformIds");
			_softBootDataBlock = info.Get<DataBlock>("_softBootDataBlock");
			_applicationDataBlocks = info.Get<DataBlock[]>("_applicationDataBlocks");
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_sidIdentifier", _sidIdentifier);
			info.AddValue("_platformIds", _platformIds);
			info.AddValue("_softBootDataBlock", _softBootDataBlock);
			info.AddValue("_applicationDataBlocks", _applicationDataBlocks);
		}
	}
}
