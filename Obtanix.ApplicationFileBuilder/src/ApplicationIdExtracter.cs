/*
 * Reads an application id string from an object file. Files ending in ".abs" are parsed as ELF
 * from a stream; all others go to the COFF parser by path. Both parsers call back into this object
 * as IObjectFileParserListener, and only the one-dimensional array and string callbacks do any
 * work. When a symbol's name equals the configured parameter name, its initial values are read as
 * decimal byte values and turned into characters. The constructor throws unless this yields a
 * non-empty id, so a constructed instance always has one.
 */
using System;
using System.IO;
using Obtanix.ObjectFile;
using Obtanix.ObjectFile.Coff;
using Obtanix.ObjectFile.ELF;
using System.Collections.Specialized;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ApplicationFileBuilder
{
	class ApplicationIdExtracter : IObjectFileParserListener
	{
		string _applicationId;
		readonly string _applicationIdParameterName;
		
		public ApplicationIdExtracter(string objectFilePath, string applicationIdParameterName)
		{
			_applicationIdParameterName = applicationIdParameterName;

			string objectFileExtension = Path.GetExtension(objectFilePath);
			// The comparison is case-sensitive, so ".ABS" goes to the COFF parser.
			if (objectFileExtension.Equals(".abs"))
			{
				Stream objectFileStream = File.OpenRead(objectFilePath);
				try
				{
					ElfParser elfParser = new ElfParser(objectFileStream);
					elfParser.Parse(this);
				}
				finally
				{
					objectFileStream.Close();
				}
			}
			else
			{
				CoffFileParser coffFileParser = new CoffFileParser(objectFilePath, this);
				try
				{
					coffFileParser.Parse();
				}
				finally
				{
					coffFileParser.Close();
				}
			}

			// Covers a name that never matched, an id reset to null by an overflow, and values
			// that were all zero.
			if (String.IsNullOrEmpty(_applicationId))
			{
				throw new System.ApplicationException("Object file did not have a valid application id parameter: no parameter matched name");
			}
		}

		#region IObjectFileParserListener Members

		public string ApplicationId
		{
			get
			{
				return _applicationId;
			}
		}

		public void OnArray(string name, uint address, IDataType type, int[] dimensionSizes, string[] initialValues)
		{
			// Arrays of more than one dimension are ignored.
			if (dimensionSizes.Length == 1)
			{
				OnPotentialString(name, address, type, initialValues, dimensionSizes[0]);
			}
		}

		public void OnDataItem(string name, uint address, IDataType type, string initialValue)
		{
		}

		public void OnEnumeration(string name, string enumName, IDataType type, uint address, string initialValue)
		{
		}

		public void OnEnumerationDefinition(string name, ListDictionary enumerations)
		{
		}

		public void OnEventsStatusDefinition(EventStatusDescriptor eventStatusDescriptor, uint address)
		{
		}

		public void OnPotentialString(string name, uint address, IDataType type, string[] characterInitialValues, int size)
		{
			// Exact, case-sensitive match; if several symbols match, the last one parsed sets the
			// id.
			if (name.Equals(_applicationIdParameterName))
			{
				BuildApplicationId(characterInitialValues);
			}
		}

		#endregion

		private void BuildApplicationId(string [] initialValues)
		{
			if (initialValues == null || initialValues.Length == 0)
			{
				throw new System.ApplicationException(
					"Object file did not have a valid application id parameter: initial value was null or empty");
			}

			_applicationId = String.Empty;

			// The last initial value is never read. Example: {"65", "66", "0"} reads 65 and 66 and
			// gives "AB"; a null entry is skipped, and a non-numeric entry throws FormatException
			// out of the constructor.
			for (int x = 0; x < initialValues.Length-1; x++ )
			{
				string value = initialValues[x];
				if (value != null)
				{
					try
					{
						char thisCharacter = Convert.ToChar(Convert.ToByte(value));

						//ignore trailing nulls
						if(thisCharacter != 0)
						{
							_applicationId += thisCharacter;
						}
					}
					catch(OverflowException)
					{
						//encountered an actual string - ensure we did not actually get a string
						_applicationId = null;
						// The null id makes the constructor throw its "no parameter matched"
						// exception.
						break;
					}
				}
			}
		}
	}
}
