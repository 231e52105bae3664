using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Obtanix.Utility;

namespace Obtanix.Firmware
{
	/// <summary>
	/// A .wapp application file: the FormattedStream header of the Application format, then the
	/// binary-serialized WAppFirmware.
	/// </summary>
	public class WAppDocument
	{
		const ushort CurrentFileFormatVersion = 2;

		readonly string _path;
		readonly WAppFirmware _firmware;

		public WAppDocument(string path, WAppFirmware firmware)
		{
			_path = path;
			_firmware = firmware;
		}

		public WAppFirmware Firmware
		{
			get
			{
				return _firmware;
			}
		}

		/// <summary>
		/// Writes the file into the stream and leaves the stream open for its owner to close.
		/// </summary>
		public void Save(Stream stream)
		{
			FormattedStream formattedStream = new FormattedStream(stream, FormattedStream.FormatTypes.Application, CurrentFileFormatVersion);
			new BinaryFormatter().Serialize(formattedStream, _firmware);
			formattedStream.Flush();
		}

		public static WAppDocument Open(string path)
		{
			using (FileStream fileStream = File.OpenRead(path))
			{
				FormattedStream formattedStream = new FormattedStream(fileStream);
				if (formattedStream.FormatType != FormattedStream.FormatTypes.Application || formattedStream.Version != CurrentFileFormatVersion)
				{
					throw new InvalidDataException(String.Format("{0} is not a version {1} application file", path, CurrentFileFormatVersion));
				}
				return new WAppDocument(path, (WAppFirmware)new BinaryFormatter().Deserialize(formattedStream));
			}
		}
	}
}
