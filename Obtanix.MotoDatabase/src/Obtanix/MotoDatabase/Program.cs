/*
 * Reads a MotoTune XML description of variables (VarDecs) and writes C source files that describe
 * them as lookup tables. Main reads the switches into the static Options, loads the XML, and
 * groups the VarDecs into per-table lists numbered 0 to 7, filling gaps in item numbers. It then
 * runs one of two modes. The XCP mode assigns virtual addresses and writes a characteristic table
 * and a measurement table. The default mode writes a TableDB file of address and size rows and a
 * database file of descriptive rows. Each generator appends C text to a StringBuilder with arrays
 * placed before the rows that refer to them, and messages collect in an XmlMessageWriter that is
 * written out at the end, even after a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Threading;

using Converters = LorlaVex.TDB.DataModel.Utilities;
using FileIO = LorlaVex.TDB.DataModel.Utilities;
using TDB_DataModel = LorlaVex.TDB.DataModel;
using NumberStyles = System.Globalization.NumberStyles;

namespace Obtanix.MotoDatabase
{
	/// <summary>
	/// Program has no fields of its own; switch handlers and generators share settings only through
	/// the static Options, so the handlers registered in Main must have run before any generator
	/// reads an output name, path or include list.
	/// </summary>
	internal class Program
	{
		/// <summary>
		/// Application starts here.
		/// </summary>
		private static void Main(string[] args)
		{
			
			/// force culture to invariant to keep parsing simpler
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

			/// parse the command line switches and their arguments
			var commandLineParser = new CommandLineParser(Environment.CommandLine);
			
			commandLineParser.CaseInsensitive = true; // ignore case when comparing switches

			// process the source MotoTune.xml file
			commandLineParser.AddSwitch("m", MotoTuneXMLSwitch);
			// An explicit -l value wins over the log path MotoTuneXMLSwitch derives: if -l is
			// handled first that method keeps it, and if handled later this handler overwrites it.
			commandLineParser.AddSwitch("l"							, (@switch, value) => { Options.LogfilePath = value; });
			commandLineParser.AddSwitch("o"							, (@switch, value) => { Options.OutputPath = value; });
			commandLineParser.AddSwitch("u"							, (@switch, value) => { Options.UpdatedMotoTuneXmlPath = value; });
			commandLineParser.AddSwitch("includeFiles"	, (@switch, value) => { Options.IncludeFiles.AddRange(value); });
			// These three flag switches ignore their value. With -xcptdb set, only the XCP file is
			// produced, because the TableDB and database branches below also require XcpTableDB_C
			// to be false.
			commandLineParser.AddSwitch("xcptdb"				, (string @switch, string value) => { Options.XcpTableDB_C = true; });
			commandLineParser.AddSwitch("nodll"					, (string @switch, string value) => { Options.NoDatabase_C = true; });
			commandLineParser.AddSwitch("notdb"					, (string @switch, string value) => { Options.NoTableDB_C = true; });
			commandLineParser.AddSwitch("help"					, (string @switch, string value) => { ShowUsage(); });

			// invoke the handling methods now that all switch handlers are registered and parsing rules are known
			commandLineParser.Parse();
			

			// These checks run before the message writer exists, so their failures go only to
			// standard error; if every -m value named a missing file, MotoTuneXmlPath is still
			// empty and the run ends here with exit code 1.
			if (string.IsNullOrEmpty(Options.MotoTuneXmlPath))
			{
				ShowUsage();
				Console.Error.WriteLine("\nPlease provide a valid MotoTune XML path.\n");
				Environment.ExitCode = 1;
				return;
			}

			if(string.IsNullOrEmpty(Options.OutputPath))
			{
				ShowUsage();
				Console.Error.WriteLine("\nPlease provide the path to save output files.\n");
				Environment.ExitCode = 1;
				return;
			}

			if(!Directory.Exists(Options.OutputPath))
			{
				Console.Error.WriteLine("\nThe supplied output path does not exist.\n");
				Environment.ExitCode = 1;
				return;
			}

			// translate relative output path to full name
			Options.OutputPath = Path.GetFullPath(Options.OutputPath);

			// Exit if the supplied arguments resulted in an empty jobs request
			if(Options.NoDatabase_C && Options.NoTableDB_C && !Options.XcpTableDB_C)
			{
				// ExitCode stays at its default of 0 here, since an empty job request is not
				// treated as an error.
				Console.Error.WriteLine("\nExiting: Nothing to do.\n");
				return;
			}

			// By this point LogfilePath is normally set, either from -l or derived from the XML
			// path in MotoTuneXMLSwitch.
			XmlMessageWriter messageWriter = new XmlMessageWriter(Options.LogfilePath);

			// try to load the source as a .MotoTuneDll XML file.
			try
			{
				// Any exception from loading, sorting, generating or writing falls to the catch
				// below and abandons the remaining outputs; files already written stay on disk.
				var motoTuneDllVarDecs = LoadMotoTuneDll(Options.MotoTuneXmlPath, messageWriter);
				var sortedVarDecs = SortVarDecsIntoTables(motoTuneDllVarDecs);

        if (Options.XcpTableDB_C)
        {
          var sb = new StringBuilder();
          // Addresses are assigned in place on the loaded VarDec objects before the XCP table is
          // generated from the same array, and the optional Save that follows runs on those same
          // objects.
          GenerateXcpVirtualAddresses(motoTuneDllVarDecs.VarDecs, messageWriter);
          GenerateXcpTableDB_C(sb, Options.XcpTableDB_C_Name, sortedVarDecs, motoTuneDllVarDecs.VarDecs, messageWriter);
          Write(sb, Path.Combine(Options.OutputPath, Options.XcpTableDB_C_Name), messageWriter);

          if(!string.IsNullOrEmpty(Options.UpdatedMotoTuneXmlPath))
          {
            motoTuneDllVarDecs.Save(Options.UpdatedMotoTuneXmlPath);
          }
        }

				if(!Options.NoTableDB_C && !Options.XcpTableDB_C)
				{
					var sb = new StringBuilder();

					GenerateTableDB_C(sb, Options.TableDB_C_Name, sortedVarDecs, messageWriter);

					Write(sb, Path.Combine(Options.OutputPath, Options.TableDB_C_Name), messageWriter);
				}

				if(!Options.NoDatabase_C && !Options.XcpTableDB_C)
				{
					// FindLast takes the last Table0Revision element if there are several; without
					// one, table 0 gets revision 9, and a non-numeric value makes int.Parse throw,
					// which the catch reports.
					var table0RevElement = Array.FindLast(motoTuneDllVarDecs.UnknownElements, element => element.Name == "Table0Revision");
					int table0Rev   = table0RevElement == null ? 9 : int.Parse(table0RevElement.InnerText);

					var sb = new StringBuilder();

					GenerateDatabase_C(sb, Options.Database_C_Name, sortedVarDecs, table0Rev, messageWriter);

					Write(sb, Path.Combine(Options.OutputPath, Options.Database_C_Name), messageWriter);
				}


				// The counts logged include clones inserted for missing items and the one-entry
				// lists given to absent tables.
				if (sortedVarDecs != null && messageWriter != null)
				{
					foreach (var kvp in sortedVarDecs)
					{
						messageWriter.Add(new Message(MessageCategory.Detail, 
							string.Format("Generated Table number {0} with {1} vardecs.", kvp.Key, kvp.Value.Count)));
					}
				}
			}
			catch (Exception ex)
			{
				// Only the outermost message reaches the console; for load failures,
				// LoadMotoTuneDll has already logged the full inner-exception chain.
				Console.Error.WriteLine(ex.Message + Environment.NewLine + "See log file:" + Options.LogfilePath);
				Environment.ExitCode = 1;
			}

			// The finalizer need not run at process exit, so the log is written here; as there, a
			// failure to write it is not fatal.
			try
			{
				// Runs after success and after a caught failure alike, so the log records what
				// happened up to any error.
				messageWriter.Write();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Handler for -m. A path that does not exist is reported and ignored, so a later valid -m
		/// can still set it. With "-m cal.xml" present and no -l, the log becomes the full path of
		/// cal.xml followed by ".log".
		/// </summary>
		private static void MotoTuneXMLSwitch(string @switch, string value)
		{
			if (!File.Exists(value))
			{
				Console.Error.WriteLine("{0} does not exist", value);
			}
			else
			{
				Options.MotoTuneXmlPath = value;
			}

			if (string.IsNullOrEmpty(Options.LogfilePath) && !string.IsNullOrEmpty(Options.MotoTuneXmlPath))
			{
				Options.LogfilePath = Path.GetFullPath(Options.MotoTuneXmlPath) + ".log";
			}
		}


		#region Load / Parse XML

		/// <summary>
		/// On failure, one error line joins the outer and inner messages, e.g. "Failed to load
		/// MotoTuneDLL xml format: A :: B :: C" for a chain of three, and an
		/// InvalidOperationException is thrown with the original as its inner exception.
		/// </summary>
		static TDB_DataModel.MotoTuneDll LoadMotoTuneDll(string path, IMessageCollector messageWriter)
		{
			if (string.IsNullOrEmpty(path))
				throw new ArgumentNullException("path");

			if (messageWriter != null)
			{
				messageWriter.Add(new Message(MessageCategory.Detail, "Loading MotoTuneDll xml format: " + path));
			}

			TDB_DataModel.MotoTuneDll motoTuneDllVarDecs = null;

			try
			{
				motoTuneDllVarDecs = TDB_DataModel.MotoTuneDll.Load(path);
			}
			catch (Exception ex)
			{
				if (messageWriter != null)
				{
					var errString = "Failed to load MotoTuneDLL xml format: " + ex.Message;

					for (var exScope = ex.InnerException; exScope != null; exScope = exScope.InnerException)
					{
						errString += " :: " + exScope.Message;
					}

					messageWriter.Add(new Message(MessageCategory.Error, errString));
				}

				throw new InvalidOperationException("Failed to load MotoTuneDLL XML source", ex);
			}

			return motoTuneDllVarDecs;
		}

		/// <summary>
		/// Returns each table number mapped to its VarDecs in item order. At least one VarDec is
		/// required, since VarDecs[0] is read first. After grouping, keys 0 through 7 are always
		/// present, so later generators can index sortedVarDecs[0] to [7] directly; keys of 8 or
		/// more are kept but not gap-filled.
		/// </summary>
		private static Dictionary<int, List<TDB_DataModel.VarDec>> SortVarDecsIntoTables(TDB_DataModel.MotoTuneDll motoTuneDllVarDecs)
		{
			var varDecDictionary	= new Dictionary<int, List<TDB_DataModel.VarDec>>();
			var varDecTable				= new List<TDB_DataModel.VarDec>();
			var currentTable			= motoTuneDllVarDecs.VarDecs[0].Table;

			// Assume VarDecs are ordered by table in increasing order

			// sort VarDecs by table, and ensure item index increases contiguously for each table in the VarDecs collection
			foreach (var varDec in motoTuneDllVarDecs.VarDecs)
			{
				// A change of table number closes the current run. Assigning by key means a table
				// number that reappears overwrites its earlier list: tables 0,0,1,0 leave table 0
				// holding only the last VarDec.
				if(varDec.Table != currentTable)
				{
					varDecDictionary[currentTable] = varDecTable;
					varDecTable = new List<TDB_DataModel.VarDec>();
					currentTable = varDec.Table;
				}

				varDecTable.Add(varDec);
			}
			varDecDictionary[currentTable] = varDecTable;

			// Create and Insert vardecs where the item indecies are missing
			for (int table = 0; table < 8; table++)
			{
				if (!varDecDictionary.ContainsKey(table))
				{
					// An absent table gets a one-entry list holding the file's first VarDec
					// itself, not a clone, so that entry's Table and Item still describe the
					// original.
					varDecDictionary[table] = new List<TDB_DataModel.VarDec>() { motoTuneDllVarDecs.VarDecs[0] };
				}
				else
				{
					// The loop below inserts into the dictionary's list, so it enumerates this
					// copy; inserting into the list being enumerated would make foreach throw.
					var currentTableVarDecs = new List<TDB_DataModel.VarDec>(varDecDictionary[table]);
					var item = 0;

					foreach (var varDec in currentTableVarDecs)
					{
						// Inserts a clone of the table's first VarDec for each missing item
						// number. For items 0, 1, 4, the counter reaches 2 at the VarDec with Item
						// 4, so clones with Item 2 and 3 go in at positions 2 and 3, giving 0 to
						// 4. Insert(item, ...) lands correctly only because positions before item
						// already hold items 0 to item-1, which needs ascending, unique items.
						for(; item < varDec.Item; item++)
						{
							var newVarDec = currentTableVarDecs[0].Clone();
							newVarDec.Item = item;
							varDecDictionary[table].Insert(item, newVarDec);
						}
						item++;
					}
				}
			}

			return varDecDictionary;
		}
		#endregion

		#region Generate: LorlaVex.c
		/// <summary>
		/// The steps follow C declaration order. The class lists come first because each
		/// Parameter_List row takes the address of a class-list element. The TableNRev lists follow
		/// the tables they name, and the fixed TableList, ProjectList and Database blocks come last
		/// because they name the rev lists.
		/// </summary>
		private static void GenerateDatabase_C(StringBuilder sb, string filename, Dictionary<int, List<TDB_DataModel.VarDec>> sortedVarDecs, int table0Rev, XmlMessageWriter messageWriter)
		{
			GenerateHeader(sb, filename, messageWriter);

			sb.AppendLine("#include <TDBDefn.h>\r\n" +
						  "\r\n\r\n\r\n" +
						  "#define  NO_TDB_PARSE");
			sb.AppendLine();

			// The class tables and every Parameter_List row both use positions in this lookup as
			// indexes, so one lookup is built and shared.
			var classLookup = GenerateDatabaseClassLookup(sortedVarDecs);

			GenerateDatabaseClassTables(sb, sortedVarDecs, classLookup, messageWriter);

			GenerateDatabaseTables(sb, sortedVarDecs, classLookup, messageWriter);
			GenerateDatabaseTableRevLists(sb, sortedVarDecs, classLookup, table0Rev, messageWriter);

			// TableList[8] names exactly the Table0Rev to Table7Rev arrays emitted above, and the
			// Database row's length of 5 matches the five ProjectList rows, so a project row added
			// here needs that count changed as well.
			sb.AppendLine("\r\nTable_List TableList[8]=\r\n"															+
								"{\r\n"																										+
								"{    0      , Table0Rev              ,1      ,\"Table 0\"      },\r\n"	+
								"{    1      , Table1Rev              ,1      ,\"Table 1\"      },\r\n"	+
								"{    2      , Table2Rev              ,1      ,\"Table 2\"      },\r\n"	+
								"{    3      , Table3Rev              ,1      ,\"Table 3\"      },\r\n"	+
								"{    4      , Table4Rev              ,1      ,\"Table 4\"      },\r\n"	+
								"{    5      , Table5Rev              ,1      ,\"Table 5\"      },\r\n"	+
								"{    6      , Table6Rev              ,1      ,\"Table 6\"      },\r\n"	+
								"{    7      , Table7Rev              ,1      ,\"Table 7\"      },\r\n"	+
								"};\r\n\r\n"																								+
								"Project_List   ProjectList[5]=\r\n"																+
								"{\r\n"																										+
								"/*\r\n"																									+
								"Project  ,Table_List         ,Length     ,Description   \r\n"	+
								"*/\r\n"																									+
								"{       6   ,TableList          ,8          ,\"MPC555\"}, \r\n"	+
								"{     27   ,TableList          ,8          ,\"MR27\"    }, \r\n"	+
								"{     41   ,TableList          ,8          ,\"MC41\"    }, \r\n"	+
								"{     43   ,TableList          ,8          ,\"Demo\"    }, \r\n"	+
								"{   100   ,TableList          ,8          ,\"HCS12\"  }, \r\n"	+
								"};\r\n\r\n"																								+
								"DB_info   Database=\r\n"																+
								"{\r\n"																									+
								"/*\r\n"																										+
								"Struct Major  ,Struct Minor   ,Project_List     ,Length,    AliasList,  AliasLen\r\n"	+
								"*/\r\n"																									+
								"\tSTRUCT_MAJ       ,      0        ,ProjectList      ,5,         NULL,       0 \r\n"	+
								"};\r\n\r\n");

			if (classLookup != null && messageWriter != null)
			{
				foreach(var kvp in classLookup)
					messageWriter.Add(new Message(MessageCategory.Detail, string.Format("Generated {0} vardecs of type {1}", kvp.Value.Count, kvp.Key.ToString())));
			}
		}
		#endregion
			
		#region Generate: XcpTableDB.c
		/// <summary>
		/// Header, -includeFiles list, __FAR_POINTER default and externs come before the two tables
		/// because the table rows take the addresses of those externs. The two trailing functions
		/// report each table's element count through CountOf.
		/// </summary>
		private static void GenerateXcpTableDB_C(StringBuilder sb, string filename, Dictionary<int, List<TDB_DataModel.VarDec>> sortedVarDecs, TDB_DataModel.VarDec[] originalVarDecs, XmlMessageWriter messageWriter)
		{
			GenerateHeader(sb, filename, messageWriter);

      GenerateXcpIncludeFiles(sb, messageWriter);

			GenerateDefines(sb, messageWriter);
			GenerateExterns(sb, sortedVarDecs, messageWriter);

      GenerateXcpTdbTables(sb, originalVarDecs, messageWriter);
      sb.AppendLine();
      sb.AppendLine("NativeVar_U XCP_GetNumCharacteristicItems(void) { return CountOf(XCP_Characteristic_Table); }");
      sb.AppendLine("NativeVar_U XCP_GetNumMeasurementItems(void)    { return CountOf(XCP_Measurement_Table); }");
      sb.AppendLine();
    }
    #endregion
    
    #region Generate: TableDB.c
    /// <summary>
    /// Primary generation for structure
    /// </summary>
    private static void GenerateTableDB_C(StringBuilder sb, string filename, Dictionary<int, List<TDB_DataModel.VarDec>> sortedVarDecs, XmlMessageWriter messageWriter )
		{
			GenerateHeader(sb, filename, messageWriter);

			GenerateIncludeFiles(sb, messageWriter);

			GenerateDefines(sb, messageWriter);
			GenerateExterns(sb, sortedVarDecs, messageWriter);

			sb.AppendLine();
			sb.AppendLine("#include <Pragma_Section_Start_ERIToolsTable_rodata.h>");
			sb.AppendLine();

			GenerateTdbTables(sb, sortedVarDecs, messageWriter);

			sb.AppendLine("#include <Pragma_Section_End_rodata.h>");

			GenerateTdbTableList(sb, sortedVarDecs, messageWriter);
			GenerateTdbTableListAccessor(sb, messageWriter);
		}

    #region Generate Helper Methods

    /// <summary>
    /// Differs from GenerateIncludeFiles only by omitting the NO_TDB_PARSE define; each
    /// -includeFiles entry becomes a quoted #include in the order given.
    /// </summary>
    private static void GenerateXcpIncludeFiles(StringBuilder sb, XmlMessageWriter messageWriter)
    {
      sb.AppendLine("/* --- INCLUDE FILES --------------------------------------------------------------------------------------*/");

      foreach(var fileName in Options.IncludeFiles)
      {
        sb.AppendLine(string.Format("#include \"{0}\"", fileName));
      }

      sb.AppendLine();
      sb.AppendLine();
    }

    /// <summary>
    /// Splits the VarDecs in file order into characteristics (Context storage or Text class) and
    /// measurements (all others), the same test GenerateXcpVirtualAddresses uses to pick its
    /// address counter. The entries list is shared by both passes, so each name appears once across
    /// the two tables and later VarDecs with a name already emitted are skipped.
    /// </summary>
    private static void GenerateXcpTdbTables(StringBuilder sb, TDB_DataModel.VarDec[] originalVarDecs, XmlMessageWriter messageWriter)
    {
      var entries = new List<string>();
      
      // Parameters
      sb.AppendLine("const S_XCP_VirtualAddressParameter XCP_Characteristic_Table[] =");
      sb.AppendLine("{");
      
      foreach(var varDec in originalVarDecs)
      {
        if(varDec.Storage == TDB_DataModel.Storage.Context || varDec.Class == TDB_DataModel.ClassID.Text)
        {
          if(!entries.Contains(varDec.Name))
          {
            GenerateXcpTableEntry(sb, varDec, originalVarDecs, messageWriter);
            entries.Add(varDec.Name);
          }
        }
      }

      sb.AppendLine("};");
      sb.AppendLine();

      // Measurements
      sb.AppendLine("const S_XCP_VirtualAddressParameter XCP_Measurement_Table[] =");
      sb.AppendLine("{");
      
      foreach(var varDec in originalVarDecs)
      {
        if(varDec.Storage != TDB_DataModel.Storage.Context && varDec.Class != TDB_DataModel.ClassID.Text)
        {
          if(!entries.Contains(varDec.Name))
          {
            GenerateXcpTableEntry(sb, varDec, originalVarDecs, messageWriter);
            entries.Add(varDec.Name);
          }
        }
      }

      sb.AppendLine("};");
      sb.AppendLine();
    }

    /// <summary>
    /// Row layout: online address, pointer to the variable, read level, write level, pointer flag,
    /// byte size from CalculateVarDecSize, and the VarDec name as a C comment. A Struct expression,
    /// when present, replaces the name so the pointer targets that expression.
    /// </summary>
    private static void GenerateXcpTableEntry(StringBuilder sb, TDB_DataModel.VarDec v, TDB_DataModel.VarDec[] VarDecs, XmlMessageWriter messageWriter)
    {       
      var name = (!string.IsNullOrEmpty(v.Struct)) ? v.Struct : v.Name;
			if (v.Class == TDB_DataModel.ClassID.Text 
				&& v.TextLen > 1 
				&& GenerateTdbEntryIsPointer(v) == 0)
      {
        // A non-pointer Text longer than one character is addressed by its first element:
        // everything from the first '[' is dropped and "[0]" appended, so "Serial[3]" becomes
        // "Serial[0]" and "cfg.name" becomes "cfg.name[0]".
        name = name.Split('[')[0] + "[0]";
      }

			int readLevel,writeLevel;			
			GenerateXcpParameterAccess(v.Access, out readLevel, out writeLevel);

      sb.AppendLine(string.Format("{{ {0}, (void* __FAR_POINTER) &{1}, {2}, {3}, {4}, {5} }}, /* {6} */",
           v.FormattedOnlineAddress
        ,  name
        ,  readLevel
        ,  writeLevel
        ,  GenerateTdbEntryIsPointer(v)
        ,  CalculateVarDecSize(v, VarDecs, messageWriter)
        ,  v.Name
      ));
    }

		private static void GenerateXcpParameterAccess(string source, out int readLevel, out int writeLevel)
		{
			// Each space-separated token is one access level, with its position as the level
			// number. The first token containing R sets readLevel and the first containing W sets
			// writeLevel. Example: "NA RO RW RW" gives read 1 and write 2.
			// Tokens are read in any letter case, as in GenerateParameterAccess.
			var rwLevels = source.ToUpperInvariant().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			// A motostat or xcp tool can check the byte of this field that corresponds to their level. If no permissions can be set, these will never be readable or writeable.
			bool foundReadAccess	= false;
			bool foundWriteAccess = false;
			readLevel							= 255;
			writeLevel						= 255;

			// Another trace: "NA WO RW RO" sets write 1 at WO, then read 2 at RW, and the loop
			// stops there. The breaks only end the scan once both levels are found; they do not
			// change the result.
			for (int i = 0; i < rwLevels.Length; i++)
			{
				if (!foundReadAccess && rwLevels[i].Contains("R"))
				{
					readLevel			= i;
					foundReadAccess	= true;

					if (foundWriteAccess) break;
				}

				if (!foundWriteAccess && rwLevels[i].Contains("W"))
				{
					writeLevel			= i;
					foundWriteAccess	= true;

					if (foundReadAccess) break;
				}
			}
		}

    /// <summary>
    /// The emitted accessor returns the address of EriRequestTableList[table] as given, so table
    /// must be less than that list's length.
    /// </summary>
    private static void GenerateTdbTableListAccessor(StringBuilder sb, XmlMessageWriter messageWriter)
    {
      sb.AppendLine(
 @"/* --- LOCAL FUNCTIONS ------------------------------------------------------------------------------------*/

S_EriReqTblList const* GetERIRequestTablePtr(uint1 table)
{
    return (&EriRequestTableList[table]);
}");
      sb.AppendLine();
    }

		private static void GenerateTdbTableList(StringBuilder sb, Dictionary<int, List<TDB_DataModel.VarDec>> sortedVarDecs, XmlMessageWriter messageWriter)
    {
      // The list length is the number of keys and row i names Table{i}, so the keys must run
      // exactly from 0 to Count-1; SortVarDecsIntoTables supplies 0 through 7, matching the eight
      // arrays GenerateTdbTables writes. Each row pairs an array with its VarDec count, inserted
      // clones included.
      sb.AppendFormat("const S_EriReqTblList EriRequestTableList[{0}] ={1}", sortedVarDecs.Keys.Count, Environment.NewLine);
      sb.AppendLine("{");

      for (int i = 0; i < sortedVarDecs.Keys.Count; i++)
      {
        sb.AppendFormat("    {{ Table{0}, {1} }},", i, sortedVarDecs[i].Count);
        sb.AppendLine();
      }

      sb.AppendLine("};");
      sb.AppendLine();
    }
    
    /// <summary>
    /// Always writes Table0 to Table7, one row per VarDec in list order. For a table that had
    /// VarDecs, a row's position therefore equals its Item number after gap filling; an absent
    /// table still gets its one placeholder row.
    /// </summary>
    private static void GenerateTdbTables(StringBuilder sb, Dictionary<int, List<TDB_DataModel.VarDec>> sortedVarDecs, XmlMessageWriter messageWriter)
    {
      for (int tableNumber = 0; tableNumber < 8; tableNumber++)
      {
        sb.AppendFormat("const S_EriRequestTable Table{0}[] __SECTION_ERITOOLSTABLE_RODATA__ ={1}", tableNumber, Environment.NewLine);
        sb.AppendLine("{");

        var varDecs = sortedVarDecs[tableNumber];
        foreach (var varDec in varDecs)
        {
          GenerateTdbTableEntry(sb, varDec, messageWriter);
        }

        sb.AppendLine("};");
        sb.AppendLine();
      }
    }

		/// <summary>
		/// Row layout: variable address, numeric access mask, pointer flag, CLASS_ name, element
		/// count, storage, float flag, signed flag, element size in bytes, and the name as a
		/// comment. Storage is formatted by its enum member name, so that name must exist as an
		/// identifier in the C build. Text names follow the same "[0]" rule as
		/// GenerateXcpTableEntry.
		/// </summary>
		private static void GenerateTdbTableEntry(StringBuilder sb, TDB_DataModel.VarDec v, XmlMessageWriter messageWriter)
		{
			string name;

			if (!string.IsNullOrEmpty(v.Struct))
				name = v.Struct;
			else
				name = v.Name;

			if (v.Class == TDB_DataModel.ClassID.Text
				&& v.TextLen > 1
				&& GenerateTdbEntryIsPointer(v) == 0)
			{
				name = name.Split('[')[0] + "[0]";
			}

			sb.AppendLine(string.Format(
				"{{(void* __FAR_POINTER) &{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8} }}, /* {9} */",
				  name                                    // {0}
				, GenerateParameterAccess(v.Access, false)// {1}
				, GenerateTdbEntryIsPointer(v)            // {2}
				, GenerateTdbEntryClassName(v.Class)      // {3}
				, GenerateTdbEntrySize(v)                 // {4}
				, v.Storage                               // {5}
				, GenerateTdbEntryIsFloat(v.Type)         // {6}
				, GenerateTdbEntryIsSigned(v.Type)        // {7}
				, GenerateTdbEntryElementSize(v.Type)     // {8}
				, v.Name));
		}

		/// <summary>
		/// Bytes per element for the TableDB row; any type not listed falls back to 1 byte.
		/// </summary>
		private static int GenerateTdbEntryElementSize(TDB_DataModel.TypeID type)
		{
			var byteCount = 1;

			switch (type)
			{
				case TDB_DataModel.TypeID.UInt8   :
				case TDB_DataModel.TypeID.Int8    :
				case TDB_DataModel.TypeID.Text    : byteCount = 1; break;
				case TDB_DataModel.TypeID.UInt16  :
				case TDB_DataModel.TypeID.Int16   : byteCount = 2; break;
				case TDB_DataModel.TypeID.WordHex : byteCount = 2; break;
				case TDB_DataModel.TypeID.UInt32  :
				case TDB_DataModel.TypeID.Int32   :
				case TDB_DataModel.TypeID.Float   : byteCount = 4; break;
				case TDB_DataModel.TypeID.Double  : byteCount = 8; break;
			}

			return byteCount;
		}

		/// <summary>
		/// The Text naming rule in both entry builders rewrites a name only when this returns 0.
		/// </summary>
		private static int GenerateTdbEntryIsPointer(TDB_DataModel.VarDec source)
		{
			if (!source.IsDereferenced)
				return 0;

			return 1;
		}

		/// <summary>
		/// Only UInt8, UInt16, UInt32 and WordHex give 0; every other type, including Text, Float
		/// and Double, is reported as signed.
		/// </summary>
		private static int GenerateTdbEntryIsSigned(TDB_DataModel.TypeID type)
		{
			if (type == TDB_DataModel.TypeID.UInt8  )
				return 0;

			if (type == TDB_DataModel.TypeID.UInt16 )
				return 0;

			if (type == TDB_DataModel.TypeID.UInt32 )
				return 0;

			if (type == TDB_DataModel.TypeID.WordHex)
				return 0;

			return 1;
		}

		private static int GenerateTdbEntryIsFloat(TDB_DataModel.TypeID type)
		{
			if (type == TDB_DataModel.TypeID.Float)
				return 1;

			if (type == TDB_DataModel.TypeID.Double)
				return 1;

			return 0;
		}

		/// <summary>
		/// Counts elements, not bytes. Array, Map and EnumArray give RowLen × ColLen (4 × 8 gives
		/// 32), Text gives TextLen, OrdArray and Table give OrdArrayLen, and any other class keeps
		/// 1. CalculateVarDecSize, by contrast, returns bytes and sizes a Table from its prelookup.
		/// </summary>
		private static int GenerateTdbEntrySize(TDB_DataModel.VarDec source)
		{
			var elementCount = 1;

			switch (source.Class)
			{
				case TDB_DataModel.ClassID.Var      :
				case TDB_DataModel.ClassID.BitVar   :
				case TDB_DataModel.ClassID.EnumVar  : elementCount = 1; break;
				case TDB_DataModel.ClassID.Array    :
				case TDB_DataModel.ClassID.Map      :
				case TDB_DataModel.ClassID.EnumArray: elementCount = source.RowLen * source.ColLen; break;
				case TDB_DataModel.ClassID.Text     : elementCount = source.TextLen; break;
				case TDB_DataModel.ClassID.OrdArray :
				case TDB_DataModel.ClassID.Table    : elementCount = source.OrdArrayLen; break;
			}

			return elementCount;
		}

		/// <summary>
		/// BitVar and EnumVar share CLASS_VAR in the TableDB; an unlisted class yields an empty
		/// string, leaving that field blank in the emitted row.
		/// </summary>
		private static string GenerateTdbEntryClassName(TDB_DataModel.ClassID source)
		{
			var className = "";

			switch (source)
			{
				case TDB_DataModel.ClassID.Var      :
				case TDB_DataModel.ClassID.BitVar   :
				case TDB_DataModel.ClassID.EnumVar  : className = "CLASS_VAR"; break;
				case TDB_DataModel.ClassID.Text     : className = "CLASS_TEXT"; break;
				case TDB_DataModel.ClassID.Array    : className = "CLASS_ARRAY"; break;
				case TDB_DataModel.ClassID.EnumArray: className = "CLASS_ENUMARR"; break;
				case TDB_DataModel.ClassID.OrdArray : className = "CLASS_ORDARR"; break;
				case TDB_DataModel.ClassID.Map      : className = "CLASS_MAP"; break;
				case TDB_DataModel.ClassID.Table    : className = "CLASS_TBL"; break;
			}

			return className;
		}

		/// <summary>
		/// Declares each referenced C object once as extern, grouped by class. The identifier is
		/// the Struct expression up to its first '.' or '[', or else the plain name. The first
		/// VarDec to reach an identifier decides its type (CType, else TdbDataType) and its class
		/// group.
		/// </summary>
		private static void GenerateExterns(StringBuilder sb, Dictionary<int, List<TDB_DataModel.VarDec>> sortedVarDecs, XmlMessageWriter messageWriter)
		{
			var classLookup = new Dictionary<TDB_DataModel.ClassID, List<string>>(8);
			var externList  = new List<string>();

			foreach (var vardecs in sortedVarDecs)
			{
				foreach (var v in vardecs.Value)
				{
					if (!classLookup.ContainsKey(v.Class))
					{
						classLookup[v.Class] = new List<string>();
					}

					if (v.Struct != null)
					{
						// Example: "engCfg.limits[2]" and "engCfg.gain" both reduce to "engCfg",
						// so only the first of them produces an extern.
						var externItem = v.Struct.Split(new char[]{ '.', '[' }, StringSplitOptions.RemoveEmptyEntries)[0];
						if (!externList.Contains(externItem))
						{
							var newExtern = string.Format("extern {0} {1}", v.CType ?? TdbDataType(v.Type), externItem);

							// With no '.', a Text, an Array or any '[' gives "[]", and a
							// two-dimensional Array adds its column count: RowLen 4, ColLen 8,
							// UInt16 gives "extern uint2 Tbl[][8];". When '[' comes before the
							// first '.', as in "cal[3].gain", the result gets "[]" alone; a '.'
							// before any '[' gives a plain extern.
							if ((v.Class == TDB_DataModel.ClassID.Text || v.Class == TDB_DataModel.ClassID.Array || v.Struct.IndexOf('[') != -1)
								&& v.Struct.IndexOf('.') == -1)
							{
								newExtern += "[]";

								if (v.Class == TDB_DataModel.ClassID.Array && v.RowLen > 1 && v.ColLen > 1)
									newExtern += string.Format("[{0}]", v.ColLen);
							}
							else if (v.Struct.IndexOf('[') != -1 && v.Struct.IndexOf('.') != -1 && v.Struct.IndexOf('[') < v.Struct.IndexOf('.'))
							{
								newExtern += "[]";
							}

							newExtern += ";";

							classLookup[v.Class].Add(newExtern);

							externList.Add(externItem);
						}
					}
					else
					{
						// Without a Struct, only Text and Array add "[]"; other classes get a
						// plain declaration of their element type.
						if (!externList.Contains(v.Name))
						{
							var newExtern = string.Format("extern {0} {1}", v.CType ?? TdbDataType(v.Type), v.Name);

							if (v.Class == TDB_DataModel.ClassID.Text || v.Class == TDB_DataModel.ClassID.Array)
							{
								newExtern += "[]";
							}

							newExtern += ";";

							classLookup[v.Class].Add(newExtern);

							externList.Add(v.Name);
						}
					}
				}
			}

			var classOrder = new TDB_DataModel.ClassID[]
			{
				  TDB_DataModel.ClassID.Var
				, TDB_DataModel.ClassID.Text
				, TDB_DataModel.ClassID.EnumVar
				, TDB_DataModel.ClassID.Array
				, TDB_DataModel.ClassID.OrdArray
				, TDB_DataModel.ClassID.Table
				, TDB_DataModel.ClassID.Map
				, TDB_DataModel.ClassID.EnumArray
				, TDB_DataModel.ClassID.BitVar
			};

			// Only these nine classes are written, each under a comment naming the class, in this
			// order.
			for (int i = 0; i < classOrder.Length; i++)
			{
				var classID = classOrder[i];
				if (classLookup.ContainsKey(classID))
				{
					sb.AppendLine("/* " + classID.ToString() + " */");
					classLookup[classID].ForEach(s => sb.AppendLine(s));
					sb.AppendLine();
				}
			}
		}

		/// <summary>
		/// Text, WordHex and any other unlisted type default to uint1.
		/// </summary>
		private static string TdbDataType(TDB_DataModel.TypeID typeID)
		{
			switch (typeID)
			{
				case TDB_DataModel.TypeID.Int8   : return "sint1";
				case TDB_DataModel.TypeID.Int16  : return "sint2";
				case TDB_DataModel.TypeID.Int32  : return "sint4";
				case TDB_DataModel.TypeID.UInt8  : return "uint1";
				case TDB_DataModel.TypeID.UInt16 : return "uint2";
				case TDB_DataModel.TypeID.UInt32 : return "uint4";
				case TDB_DataModel.TypeID.Float  : return "real4";
				case TDB_DataModel.TypeID.Double : return "real8";
			}

			return "uint1";
		}

		/// <summary>
		/// __FAR_POINTER becomes empty unless the build already defines it, so the "(void*
		/// __FAR_POINTER)" casts in the table rows compile either way.
		/// </summary>
		private static void GenerateDefines(StringBuilder sb, XmlMessageWriter messageWriter)
		{
			sb.AppendLine(
			   "/* --- DEFINES -------------------------------------------------------------------------------------------*/\r\n" +
			   "#ifndef __FAR_POINTER\r\n" +
				 "    /* Define __FAR_POINTER as nothing */\r\n" +
	       "    #define __FAR_POINTER\r\n" +
				 "#endif\r\n");

			sb.AppendLine();
			sb.AppendLine();
		}

		private static void GenerateIncludeFiles(StringBuilder sb, XmlMessageWriter messageWriter)
		{
			sb.AppendLine(
				"#define  NO_TDB_PARSE\r\n\t\r\n" + 
				"/* --- INCLUDE FILES --------------------------------------------------------------------------------------*/");

			foreach(var fileName in Options.IncludeFiles)
			{
				sb.AppendLine(string.Format("#include \"{0}\"", fileName));
			}

			sb.AppendLine();
			sb.AppendLine();
		}

		#endregion

    #region Create Database Components

    /// <summary>
    /// Lists each distinct VarDec name per class, in first-seen order over tables 0 to 7. A name's
    /// position is its index into that class's list: with ENUMVAR names [A, B], B's Parameter_List
    /// row points at &amp;ENUMVARList[1] and its definition is VarDecEnum_2. These indexes match
    /// the rows GenerateDatabaseClassTables writes only while each name belongs to one class,
    /// because that method skips a name already seen under any class.
    /// </summary>
    private static Dictionary<TDB_DataModel.ClassID, List<string>> GenerateDatabaseClassLookup(Dictionary<int, List<TDB_DataModel.VarDec>> sortedVarDecs)
		{
			var classLookup = new Dictionary<TDB_DataModel.ClassID, List<string>>();

			for (int tableNumber = 0; tableNumber < 8; tableNumber++)
			{
				var varDecs = sortedVarDecs[tableNumber];

				foreach (var varDec in varDecs)
				{
					if (!classLookup.ContainsKey(varDec.Class))
					{
						classLookup[varDec.Class] = new List<string>();
					}

					if (!classLookup[varDec.Class].Contains(varDec.Name))
					{
						classLookup[varDec.Class].Add(varDec.Name);
					}
				}

			}

			return classLookup;
		}

		/// <summary>
		/// Walks the tables in the same order as GenerateDatabaseClassLookup, making one row per
		/// distinct name. For the enum, bitfield and enum-array classes it also builds the
		/// definition arrays those rows refer to.
		/// </summary>
		private static void GenerateDatabaseClassTables(StringBuilder sb, Dictionary<int, List<TDB_DataModel.VarDec>> sortedVarDecs, Dictionary<TDB_DataModel.ClassID, List<string>> classLookup, XmlMessageWriter messageWriter)
		{
			// get total count of items in the classLookup dictionary
			var parameterCount = 0;

			foreach (var kvp in classLookup)
				parameterCount += kvp.Value.Count;

			var parameterList = new List<string>(parameterCount);
			var classItems    = new Dictionary<TDB_DataModel.ClassID, List<string>>(8);

			var enumerationList = new List<string>(classLookup.ContainsKey(TDB_DataModel.ClassID.EnumVar  ) ? classLookup[TDB_DataModel.ClassID.EnumVar  ].Count     : 10);
			var enumArrayList   = new List<string>(classLookup.ContainsKey(TDB_DataModel.ClassID.EnumArray) ? classLookup[TDB_DataModel.ClassID.EnumArray].Count * 2 : 10);
			var bitVarList      = new List<string>(classLookup.ContainsKey(TDB_DataModel.ClassID.BitVar   ) ? classLookup[TDB_DataModel.ClassID.BitVar   ].Count     : 10);

			var enumItemCount   = classLookup.ContainsKey(TDB_DataModel.ClassID.EnumVar) ? classLookup[TDB_DataModel.ClassID.EnumVar].Count : 0;

			for (int tableNumber = 0; tableNumber < 8; tableNumber++)
			{
				var varDecs = sortedVarDecs[tableNumber];

				foreach (var varDec in varDecs)
				{
					// Deduplication is by name alone across classes and tables, so a name's first
					// VarDec decides its class and its row content.
					if (!parameterList.Contains(varDec.Name))
					{
						parameterList.Add(varDec.Name);

						var classID = varDec.Class;

						if (!classItems.ContainsKey(classID))
						{
							classItems[classID] = new List<string>(classLookup[classID].Count);
						}

						switch (classID)
						{
							case TDB_DataModel.ClassID.Var:
							{
								classItems[classID].Add(GenerateDatabaseVarTableEntry(varDec));
								break;
							}
							case TDB_DataModel.ClassID.Text:
							{
								classItems[classID].Add(GenerateDatabaseTextTableEntry(varDec));
								break;
							}
							case TDB_DataModel.ClassID.Array:
							{
								classItems[classID].Add(GenerateDatabaseArrayTableEntry(varDec));
								break;
							}
							case TDB_DataModel.ClassID.EnumVar:
							{
								// The definition number is the count of enum definitions so far
								// plus one, so the nth distinct EnumVar gets VarDecEnum_n, the
								// same number GenerateDatabaseEnumTableEntry derives from its
								// classLookup position.
								enumerationList.Add(GenerateEnumDefinitionList(varDec, enumerationList.Count));
								classItems[classID].Add(GenerateDatabaseEnumTableEntry(varDec, classLookup));
								break;
							}
							case TDB_DataModel.ClassID.BitVar:
							{
								bitVarList.Add(GenerateBitfieldDefinitionList(varDec));
								classItems[classID].Add(GenerateDatabaseBitvarTableEntry(varDec));
								break;
							}
							case TDB_DataModel.ClassID.EnumArray:
							{
								// Example: with 3 EnumVars, the first EnumArray has itemID 1. Its
								// definitions are VarDecEnum_4_1, VarDecEnum_4_2 and any
								// VarDecEnum_4_3_col arrays, and its header list is
								// VardecHeaderDec_1.
								var itemID = classLookup[varDec.Class].IndexOf(varDec.Name) + 1;

								enumArrayList.Add(GenerateEnumarrayDefinitionLists(varDec, itemID, enumItemCount));
								classItems[classID].Add(GenerateDatabaseEnumarrayTableEntry(varDec, itemID, enumItemCount));
								break;
							}
							case TDB_DataModel.ClassID.OrdArray:
							{
								classItems[classID].Add(GenerateDatabaseOrdarrayTableEntry(varDec));
								break;
							}
							case TDB_DataModel.ClassID.Map:
							{
								classItems[classID].Add(GenerateDatabaseMapTableEntry(varDec));
								break;
							}
							case TDB_DataModel.ClassID.Table:
							{
								classItems[classID].Add(GenerateDatabaseTblTableEntry(varDec));
								break;
							}
						}

					}
				}
			}

			// Write out the generated type list

			var classOrder = new TDB_DataModel.ClassID[]
			{
				  TDB_DataModel.ClassID.Var
				, TDB_DataModel.ClassID.Text
				, TDB_DataModel.ClassID.Array
				, TDB_DataModel.ClassID.OrdArray
				, TDB_DataModel.ClassID.Table
				, TDB_DataModel.ClassID.Map
			};

			// Classes without definition arrays go first. The bit, enum and enum-array definitions
			// below are each written before their class list, since C needs an array declared
			// before a list entry can name it.
			for (int i = 0; i < classOrder.Length; i++)
			{
				var classID = classOrder[i];
				if (classItems.ContainsKey(classID))
				{
					sb.AppendFormat("{0}_List {0}List[{1}]=", GenerateDatabaseEntryClassName(classID), classItems[classID].Count);
					sb.AppendLine();
					sb.AppendLine("{");
					classItems[classID].ForEach(s => sb.AppendLine(s));
					sb.AppendLine("};");
					sb.AppendLine();
					sb.AppendLine();
				}
			}

			//
			// bitvars need to be written out before the bitvar list, because of the 'index' logic like enums
			//
			bitVarList.ForEach(s => sb.AppendLine(s));

			if (classItems.ContainsKey(TDB_DataModel.ClassID.BitVar))
			{
				var classID = TDB_DataModel.ClassID.BitVar;
				sb.AppendFormat("{0}_List {0}List[{1}]=", GenerateDatabaseEntryClassName(classID), classItems[classID].Count);
				sb.AppendLine();
				sb.AppendLine("{");
				classItems[classID].ForEach(s => sb.AppendLine(s));
				sb.AppendLine("};");
				sb.AppendLine();
				sb.AppendLine();
			}


			//
			// write the enumerations after the parent-item's list
			//
			enumerationList.ForEach(s => sb.AppendLine(s));

			if (classItems.ContainsKey(TDB_DataModel.ClassID.EnumVar))
			{
				var classID = TDB_DataModel.ClassID.EnumVar;
				sb.AppendFormat("{0}_List {0}List[{1}]=", GenerateDatabaseEntryClassName(classID), classItems[classID].Count);
				sb.AppendLine();
				sb.AppendLine("{");
				classItems[classID].ForEach(s => sb.AppendLine(s));
				sb.AppendLine("};");
				sb.AppendLine();
				sb.AppendLine();
			}


			//
			// The ENUMARR Class is completely different for sure - whereas the
			// EnumVar can be treated independantly, the ENUMARR class must utilize
			// more than one mototune.xml tag per tooltable entry. This not only
			// effects the way elements are parsed but also those necessary for parsing.
			//

			enumArrayList.ForEach(s => sb.AppendLine(s));

			if (classItems.ContainsKey(TDB_DataModel.ClassID.EnumArray))
			{
				var classID = TDB_DataModel.ClassID.EnumArray;
				sb.AppendFormat("{0}_List {0}List[{1}]=", GenerateDatabaseEntryClassName(classID), classItems[classID].Count);
				sb.AppendLine();
				sb.AppendLine("{");
				classItems[classID].ForEach(s => sb.AppendLine(s));
				sb.AppendLine("};");
				sb.AppendLine();
				sb.AppendLine();
			}
		}

		/// <summary>
		/// A whole-number minimum below -2147483647 uses fixed-point form: -2147483648 becomes
		/// "-2147483648.00", a floating constant in C. Written as "-2147483648", it would be the
		/// negation of 2147483648, which does not fit a 32-bit int. Other values use the general
		/// format, e.g. -5 stays "-5".
		/// </summary>
		private static string AnsiCMin(TDB_DataModel.VarDec v)
		{
			if (v.Min < -2147483647.0 && Math.Truncate(v.Min) == v.Min)
			{
				return v.Min.ToString("F");
      }
      return v.Min.ToString("G");
		}

		/// <summary>
		/// Upper-cases the TdbDataType name, so UInt16 gives UINT2; Text alone gives TXTCHAR.
		/// </summary>
		private static string DatabaseDataType(TDB_DataModel.TypeID typeID)
		{
			if (typeID == TDB_DataModel.TypeID.Text)
				return "TXTCHAR";

			return TdbDataType(typeID).ToUpper();
		}

		/// <summary>
		/// Var row: name, type, Gain, Offset, Exp, Max, Min, quoted format, mask and a trailing 0.
		/// The Array, OrdArray, Table, Map and enum builders below share this layout up to the mask
		/// and add their own fields after it.
		/// </summary>
		private static string GenerateDatabaseVarTableEntry(TDB_DataModel.VarDec v)
		{
			return string.Format("{{ \"{0}\", {1}, {2}, {3}, {4}, {5:G}, {6}, \"{7}\", {8}, 0}},"
			  , v.Name
			  , DatabaseDataType(v.Type)
			  , v.Gain
			  , v.Offset
			  , v.Exp
			  , v.Max
			  , AnsiCMin(v)
			  , v.Format
			  , v.FormattedMask
			  );
		}

		/// <summary>
		/// Text needs only its name and length, e.g. { "Serial", 16 },.
		/// </summary>
		private static string GenerateDatabaseTextTableEntry(TDB_DataModel.VarDec v)
		{
			return string.Format("{{ \"{0}\", {1} }},", v.Name, v.TextLen);
		}

		private static string GenerateDatabaseArrayTableEntry(TDB_DataModel.VarDec v)
		{
			return string.Format("{{ \"{0}\", {1}, {2}, {3}, {4}, {5:G}, {6}, \"{7}\", {8}, {9}, {10} }},"
			  , v.Name
			  , DatabaseDataType(v.Type)
			  , v.Gain
			  , v.Offset
			  , v.Exp
			  , v.Max
			  , AnsiCMin(v)
			  , v.Format
			  , v.FormattedMask
			  , v.ColLen
			  , v.RowLen
			  );
		}

		private static string GenerateDatabaseOrdarrayTableEntry(TDB_DataModel.VarDec v)
		{
			return string.Format("{{ \"{0}\", {1}, {2}, {3}, {4}, {5:G}, {6}, \"{7}\", {8}, {9}, \"{10}\", \"{11}\" }},"
			  , v.Name
			  , DatabaseDataType(v.Type)
			  , v.Gain
			  , v.Offset
			  , v.Exp
			  , v.Max
			  , AnsiCMin(v)
			  , v.Format
			  , v.FormattedMask
			  , v.OrdArrayLen
			  , v.Index
			  , v.Input
			  );
		}

		/// <summary>
		/// Prelookup and Output are written as quoted strings rather than C references, so nothing
		/// has to be declared before this row.
		/// </summary>
		private static string GenerateDatabaseTblTableEntry(TDB_DataModel.VarDec v)
		{
			return string.Format("{{ \"{0}\", {1}, {2}, {3}, {4}, {5:G}, {6}, \"{7}\", {8}, \"{9}\", \"{10}\" }},"
			  , v.Name
			  , DatabaseDataType(v.Type)
			  , v.Gain
			  , v.Offset
			  , v.Exp
			  , v.Max
			  , AnsiCMin(v)
			  , v.Format
			  , v.FormattedMask
			  , v.Prelookup
			  , v.Output
			  );
		}

		/// <summary>
		/// As with the Table row, the prelookups and output are written as quoted strings.
		/// </summary>
		private static string GenerateDatabaseMapTableEntry(TDB_DataModel.VarDec v)
		{
			return string.Format("{{ \"{0}\", {1}, {2}, {3}, {4}, {5:G}, {6:G}, \"{7}\", {8}, \"{9}\", \"{10}\", \"{11}\" }},"
			  , v.Name
			  , DatabaseDataType(v.Type)
			  , v.Gain
			  , v.Offset
			  , v.Exp
			  , v.Max
			  , AnsiCMin(v)
			  , v.Format
			  , v.FormattedMask
			  , v.ColPrelookup
			  , v.RowPrelookup
			  , v.Output
			  );
		}

		/// <summary>
		/// arrayPosition is the 1-based classLookup position and must equal the number on this
		/// VarDec's VarDecEnum_n definition; an empty Enum.Default is written as "Unknown".
		/// </summary>
		private static string GenerateDatabaseEnumTableEntry(TDB_DataModel.VarDec v, Dictionary<TDB_DataModel.ClassID, List<string>> classLookup)
		{
      int arrayPosition = classLookup[v.Class].IndexOf(v.Name) + 1;

      string defaultStr = string.IsNullOrEmpty(v.Enum.Default) ? "Unknown" : v.Enum.Default;

			return string.Format("{{ \"{0}\", {1}, {2}, {3}, {4}, {5:G}, {6}, \"{7}\", {8}, VarDecEnum_{9}, {10}, \"{11}\" }},"
			  , v.Name
			  , DatabaseDataType(v.Type)
			  , v.Gain
			  , v.Offset
			  , v.Exp
			  , v.Max
			  , AnsiCMin(v)
			  , v.Format
			  , v.FormattedMask
			  , arrayPosition
			  , v.Enum.Items.Length
			  , defaultStr
			  );
		}

		/// <summary>
		/// Points at VarDecEnum_(totalEnumVars+arrayNumber)_1 and _2 and at
		/// VardecHeaderDec_arrayNumber, which GenerateEnumarrayDefinitionLists writes from the same
		/// two numbers.
		/// </summary>
		private static string GenerateDatabaseEnumarrayTableEntry(TDB_DataModel.VarDec v, int arrayNumber, int totalEnumVars)
		{
			return string.Format("{{ \"{0}\", {1}, {2}, {3}, {4}, {5:G}, {6}, \"{7}\", {8}, {9}, {10}, VarDecEnum_{11}_1, VarDecEnum_{11}_2, VardecHeaderDec_{12} }},"
			  , v.Name
			  , DatabaseDataType(v.Type)
			  , v.Gain
			  , v.Offset
			  , v.Exp
			  , v.Max
			  , AnsiCMin(v)
			  , v.Format
			  , v.FormattedMask
			  , v.ColLen
			  , v.RowLen
        , totalEnumVars + arrayNumber
        , arrayNumber
			  );
		}

    /// <summary>
    /// Rows are ordered by value, and all names sharing a value are kept in their original order,
    /// so the row count always equals the declared Items.Length. Example: B=2, A=0, C=2 gives
    /// {0,"A"}, {2,"B"}, {2,"C"}.
    /// </summary>
    private static string GenerateEnumDefinitionList(TDB_DataModel.VarDec v, int index)
		{
			var enumBuilder = new StringBuilder();
			enumBuilder.AppendFormat("ENUMDec_List VarDecEnum_{0}[{1}]=", index + 1, v.Enum.Items.Length);
			enumBuilder.AppendLine();
			enumBuilder.AppendLine("{");

			var enumDictionary = new SortedDictionary<int, List<string>>();

			foreach (var data in v.Enum.Items)
			{
				if (!enumDictionary.ContainsKey(data.Value))
				{
          enumDictionary[data.Value] = new List<string>() { data.Name };
        }
				else
				{
          enumDictionary[data.Value].Add(data.Name);
        }
      }

      foreach (var kvp in enumDictionary)
      {
        kvp.Value.ForEach(s =>
        {
          enumBuilder.AppendFormat("{{ {0}, \"{1}\" }},", kvp.Key, s);
          enumBuilder.AppendLine();
        });
      }
      
      enumBuilder.AppendLine("};");

			return enumBuilder.ToString();
		}

		private static string GenerateEnumarrayDefinitionLists(TDB_DataModel.VarDec v, int arrayNumber, int totalEnumVars)
		{
			var sb = new System.Text.StringBuilder();
			sb.AppendFormat("ENUMDec_List VarDecEnum_{0}_1[{1}]=", (totalEnumVars + arrayNumber), v.ColHeader.EnumDef.Items.Length);
			sb.AppendLine();
			sb.AppendLine("{");

			// This dictionary keeps only the last name for a repeated value, so fewer rows than
			// the declared length can appear: X=1, Y=1 gives the single row {1,"Y"} in an array
			// declared with 2 entries.
			var enumDictionary = new SortedDictionary<int, string>();

			foreach (var data in v.ColHeader.EnumDef.Items)
			{
				enumDictionary[data.Value] = data.Name;
			}

			foreach (var kvp in enumDictionary)
			{
				sb.AppendFormat("{{ {0}, \"{1}\" }},", kvp.Key, kvp.Value);
				sb.AppendLine();
			}

			sb.AppendLine("};");
			sb.AppendLine();
			sb.AppendLine();

			//
			// Generate 2nd Variable columnEnum definitions
			//
			sb.AppendFormat("ENUMDec_List VarDecEnum_{0}_2[{1}]=", (totalEnumVars + arrayNumber), v.RowHeader.EnumDef.Items.Length);
			sb.AppendLine();
			sb.AppendLine("{");

			// The dictionary is reused for the row header, so it is cleared first; otherwise the
			// column-header values would be written into this list too.
			enumDictionary.Clear();

			foreach (var data in v.RowHeader.EnumDef.Items)
			{
				enumDictionary[data.Value] = data.Name;
			}

			foreach (var kvp in enumDictionary)
			{
				sb.AppendFormat("{{ {0}, \"{1}\" }},", kvp.Key, kvp.Value);
				sb.AppendLine();
			}

			sb.AppendLine("};");
			sb.AppendLine();
			sb.AppendLine();

			//
			// Generate per-column enumerations
			//

			var columnEnums = new SortedDictionary<int, TDB_DataModel.EnumDef>();

			// Column enums are keyed by their 0-based Column, and a later entry for the same
			// column replaces an earlier one; each is emitted as VarDecEnum_n_3_(Column+1).
			if (v.ColEnum != null)
			{
				foreach (var colEnum in v.ColEnum)
				{
					if (colEnum.EnumDef != null)
						columnEnums[colEnum.Column] = colEnum.EnumDef;
				}
			}

			foreach (var kvp in columnEnums)
			{
				sb.AppendFormat("ENUMDec_List VarDecEnum_{0}_3_{1}[{2}]=", (totalEnumVars + arrayNumber), kvp.Key + 1, kvp.Value.Items.Length);
				sb.AppendLine();
				sb.AppendLine("{");

				enumDictionary.Clear();

				foreach (var data in kvp.Value.Items)
				{
					enumDictionary[data.Value] = data.Name;
				}

				foreach (var item in enumDictionary)
				{ 
					sb.AppendFormat("{{ {0}, \"{1}\" }},", item.Key, item.Value);
					sb.AppendLine();
				}

				sb.AppendLine("};");
				sb.AppendLine();
			}

			//
			// Prepare column headers to follow columnEnum data details, and using the data just identified in the loop above
			//
			sb.AppendFormat("HEADERDec_List VardecHeaderDec_{0} [{1}]=", arrayNumber, v.ColLen);
			sb.AppendLine();
			sb.AppendLine("{");

			// One header row per column. A column with an enum points at its _3_ array with the
			// item count and default ("Unknown" if empty); other columns get {NULL, 0, ""}. ColLen
			// 3 with an enum only on column 1 gives NULL, VarDecEnum_n_3_2, NULL.
			for (int i = 0; i < v.ColLen; i++)
			{
				if (columnEnums.ContainsKey(i))
				{
          string colEnumDefaultStr = string.IsNullOrEmpty(columnEnums[i].Default) ? "Unknown" : columnEnums[i].Default;
          sb.AppendFormat("{{VarDecEnum_{0}_3_{1}, {2}, \"{3}\"}},", (totalEnumVars + arrayNumber), (i + 1), columnEnums[i].Items.Length, colEnumDefaultStr);

					sb.AppendLine();
				}
				else
				{
					sb.AppendLine("{NULL, 0, \"\"},");
				}
      }

			sb.AppendLine("};");

			return sb.ToString();
		}

		/// <summary>
		/// The third field repeats the VarDec name because that is the name of the BIT_List array
		/// GenerateBitfieldDefinitionList declares; the last field is its bit count.
		/// </summary>
		private static string GenerateDatabaseBitvarTableEntry(TDB_DataModel.VarDec v)
		{
			return string.Format("{{ \"{0}\", {1}, {2}, {3} }},", v.Name, DatabaseDataType(v.Type), v.Name, v.Bits.Length);
		}

		private static string GenerateBitfieldDefinitionList(TDB_DataModel.VarDec v)
		{
			var result = new StringBuilder();
			result.AppendFormat("BIT_List {0}[{1}]=", v.Name, v.Bits.Length);
			result.AppendLine();
			result.AppendLine("{");

			foreach (var bit in v.Bits)
			{
				// Double quotes in help text are escaped so it stays one C string literal; Name,
				// Group and the true and false texts are inserted unchanged.
				var safeHelp = bit.Help != null ? bit.Help.Replace("\"", "\\\"") : "";

				result.AppendFormat("{{ \"{0}\", \"{1}\", {2}, \"{3}\", \"{4}\", \"{5}\", 0}},"
				  , bit.Name, safeHelp, bit.BitNumber, bit.Group, bit.TrueText, bit.FalseText);
				result.AppendLine();
			}

			result.AppendLine("};");

			return result.ToString();
		}

		/// <summary>
		/// One Parameter_List TableN for each table 0 to 7, sized by that table's VarDec count,
		/// with rows in list order.
		/// </summary>
		private static void GenerateDatabaseTables(StringBuilder sb, Dictionary<int, List<TDB_DataModel.VarDec>> sortedVarDecs, Dictionary<TDB_DataModel.ClassID, List<string>> classLookup, XmlMessageWriter messageWriter)
		{
			for (int tableNumber = 0; tableNumber < 8; tableNumber++)
			{
				sb.AppendFormat("Parameter_List Table{0}[{1}]=", tableNumber, sortedVarDecs[tableNumber].Count);
				sb.AppendLine();
				sb.AppendLine("{");

				foreach (var vardec in sortedVarDecs[tableNumber])
				{
					GenerateDatabaseTableEntry(sb, vardec, classLookup, messageWriter);
				}

				sb.AppendLine("};");
				sb.AppendLine();
			}
		}

		private static void GenerateDatabaseTableRevLists(StringBuilder sb, Dictionary<int, List<TDB_DataModel.VarDec>> sortedVarDecs, Dictionary<TDB_DataModel.ClassID, List<string>> classLookup, int table0Rev, XmlMessageWriter messageWriter)
		{
			for (int tableNumber = 0; tableNumber < 8; tableNumber++)
			{
				// Each rev list has one row: the revision (table0Rev for table 0, 1 for the rest),
				// the table array and its row count. A table 3 with 12 VarDecs gives { 1, Table3,
				// 12 }.
				sb.AppendFormat("Table_Rev_List Table{0}Rev[1]=", tableNumber);
				sb.AppendLine();
				sb.AppendLine("{");
				sb.AppendFormat("{{      {0}       ,Table{1}             ,{2}             }}",
					tableNumber == 0 ? table0Rev                : 1, 
					tableNumber      , 
					sortedVarDecs[tableNumber].Count);
				sb.AppendLine();
				sb.AppendLine("};");
			}
		}

		private static void GenerateDatabaseTableEntry(StringBuilder sb, TDB_DataModel.VarDec v, Dictionary<TDB_DataModel.ClassID, List<string>> classLookup, XmlMessageWriter messageWriter)
		{
			// The row's class pointer is &<CLASS>List[index]; an ARRAY at classLookup position 2
			// gives &ARRAYList[2]. Access is written in symbolic form such as RW4+NA3+RW2+RO1
			// here, not as the hex mask of the TableDB.
			var index = classLookup[v.Class].IndexOf(v.Name);

			var safeHelp = v.Help != null ? v.Help.Replace("\"", "\\\"") : "";

			sb.AppendLine(string.Format("{{\"{0}\", \"{1}\", {2}, {3}, {4}, 0, &{2}List[{5}], 1, \"{6}\", \"{7}\", {8}, {9}, 0 }}, ",
				v.Name,                                     // {0}
				v.Units,                                    // {1}
				GenerateDatabaseEntryClassName(v.Class),    // {2}
				GenerateParameterAccess(v.Access, true),    // {3}
				v.Storage,                                  // {4}
				index,                                      // {5}
				v.Group,                                    // {6}
				safeHelp,                                   // {7}
				v.Update,                                   // {8}
				v.Item));                                   // {9}
		}

		/// <summary>
		/// These names are also the prefix of each class-list array, so the class lists and the
		/// Parameter_List pointers use the same identifiers; the TableDB uses its CLASS_ names
		/// instead.
		/// </summary>
		private static string GenerateDatabaseEntryClassName(TDB_DataModel.ClassID source)
		{
			var className = "";

			switch (source)
			{
				case TDB_DataModel.ClassID.Var      : className = "VAR";      break;
				case TDB_DataModel.ClassID.EnumVar  : className = "ENUMVAR";  break;
				case TDB_DataModel.ClassID.BitVar   : className = "BITVAR";   break;
				case TDB_DataModel.ClassID.Text     : className = "TEXT";     break;
				case TDB_DataModel.ClassID.Array    : className = "ARRAY";    break;
				case TDB_DataModel.ClassID.EnumArray: className = "ENUMARR";  break;
				case TDB_DataModel.ClassID.OrdArray : className = "ORDARR";   break;
				case TDB_DataModel.ClassID.Map      : className = "MAP";      break;
				case TDB_DataModel.ClassID.Table    : className = "TBL";      break;
			}

			return className;
		}

		/// <summary>
		/// Generates Access level: read/write/ entries for references table entries.
		/// </summary>
		private static string GenerateParameterAccess(string source, bool utilizeEnumerations)
		{
			// At least four space-separated tokens are needed, or this throws and Main reports a
			// failed run. With more than four, the first token and any between the fourth and the
			// last are dropped: "X RO RW NA RW" keeps RO RW NA RW.
			var access = source.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			if (access.Length < 4)
				throw new ApplicationException("An Access field in source content was formatted incorrectly");

			// adjust for English speakers
			if (access.Length > 4)
			{
				access = new string[] { access[1], access[2], access[3], access[access.Length - 1] };
			}

			var access_string = "";

			// this loop changes the order the four-access elements since they are processed backwards and right most is most significant
			for (int i = 4; i > 0; i--)
			{
				string currentAccessString = "";

				// Token i-1 becomes level i, so the rightmost token is level 4 and is written
				// first. Only all-upper or all-lower RO, RW and WO are recognised; anything else,
				// including mixed case, counts as NA.
				switch (access[i - 1])
				{
					case "RO":
					case "ro":
						currentAccessString = "RO" + i;
						break;
					case "RW":
					case "rw":
						currentAccessString = "RW" + i;
						break;
					case "WO":
					case "wo":
						currentAccessString = "WO" + i;
						break;
					default:
						currentAccessString = "NA" + i;
						break;
				}

				// Each level owns two bits, read in the lower bit and write in the upper: level
				// n's RO is 1 << 2(n-1), WO is twice that, and RW is both. "RO RW NA RW" gives
				// "0xC0+0x00+0x0C+0x01", which the C compiler sums to 0xCD.
				if (!utilizeEnumerations)
				{
					switch (currentAccessString)
					{
						// Nothing
						case "NA1": 
						case "NA2": 
						case "NA3": 
						case "NA4": 
								access_string += "0x00";							
								break;							
						// Read Only					
						case "RO1": access_string += "0x01"; break;
						case "WO1": access_string += "0x02"; break;
						case "RW1": access_string += "0x03"; break;
						case "RO2": access_string += "0x04"; break;
						case "WO2": access_string += "0x08"; break;
						case "RW2": access_string += "0x0C"; break;
						case "RO3": access_string += "0x10"; break;
						case "WO3": access_string += "0x20"; break;
						case "RW3": access_string += "0x30"; break;
						case "RO4": access_string += "0x40"; break;
						case "WO4": access_string += "0x80"; break;
						case "RW4": access_string += "0xC0"; break;
					}
				}
				else
				{
					access_string += currentAccessString;
				}

				if (i > 1)
				{
					access_string += "+";
				}
			}

      return access_string;
    }

    #endregion

    #endregion

    #region XCP

    /// <summary>
    /// Characteristics (Context storage, and every Text) and measurements take addresses from
    /// separate counters, visited in (Table, Item) order; each counter advances by the VarDec's
    /// CalculateVarDecSize. Two consecutive 4-byte characteristics receive the first base and base
    /// + 4.
    /// </summary>
    private static void GenerateXcpVirtualAddresses(TDB_DataModel.VarDec[] VarDecs, XmlMessageWriter messageWriter)
    {
      if (VarDecs == null)
        throw new System.Exception("No VarDecs available");

      SortedDictionary<uint, TDB_DataModel.VarDec> sortedVarDecList = new SortedDictionary<uint, TDB_DataModel.VarDec>();
      Dictionary<string, TDB_DataModel.VarDec> VarDecSimpleNameList = new Dictionary<string, TDB_DataModel.VarDec>();
      uint[] baseAddress = new uint[2];
      sortedVarDecList.Clear();
      VarDecSimpleNameList.Clear();

      baseAddress[0] = 0x80000000u; // xcp address where characteristics start
      baseAddress[1] = 0x40000000u; // xcp address where measurements start

      foreach (TDB_DataModel.VarDec vardec in VarDecs)
      {
        // Table fills the upper 16 bits and Item the lower, so table 2 item 5 gives 0x00020005 and
        // iteration runs table by table in item order; a repeated (Table, Item) pair makes Add
        // throw, which ends the run.
        sortedVarDecList.Add((uint)((vardec.Table << 16) | (vardec.Item)), vardec);
      }

      int addressArrayIndex;
      foreach (TDB_DataModel.VarDec vardec in sortedVarDecList.Values)
      {
        addressArrayIndex = (vardec.Storage == TDB_DataModel.Storage.Context) ? 0 : 1;
        if (vardec.Class == TDB_DataModel.ClassID.Text)
          addressArrayIndex = 0;

        // A repeated name copies the first VarDec's address and does not advance either counter,
        // so the VarDec of a name that sorts first decides its address and size.
        if (VarDecSimpleNameList.ContainsKey(vardec.Name))
        { // duplicate variable found (struct referring to something smaller)
          vardec.OnlineAddress = VarDecSimpleNameList[vardec.Name].OnlineAddress;
        }
        else
        {
          vardec.OnlineAddress = baseAddress[addressArrayIndex];
          // When CalculateVarDecSize returns 0 because it cannot size a VarDec, the next VarDec
          // gets the same address.
          baseAddress[addressArrayIndex] += CalculateVarDecSize(vardec, VarDecs, messageWriter);
          VarDecSimpleNameList.Add(vardec.Name, vardec);
        }
      }
    }

    // expects to be passed all of the variables that have been received from a mototune.xml file at this point
    private static uint CalculateVarDecSize(TDB_DataModel.VarDec v, TDB_DataModel.VarDec[] VarDecs, XmlMessageWriter messageWriter)
    {
      // Returns one VarDec's size in bytes: SizeOfTypeID times the element count, with Virtual
      // classes using ByteLen and Text its TextLen. Table and Map take their lengths from the
      // prelookups they name, found by name in VarDecs. When a lookup or the class fails, an error
      // goes through messageWriter, which therefore must not be null, and 0 is returned.
      switch (v.Class)
      {
        case TDB_DataModel.ClassID.Virtual:   // looks like virtuals must be treated differently from vars to get variable size (good to know)
        case TDB_DataModel.ClassID.VirtualArray:
          return v.ByteLen;

        case TDB_DataModel.ClassID.EnumArray:
        case TDB_DataModel.ClassID.Array:
          return (uint)(v.ColLen * v.RowLen * Converters.SizeOfTypeID(v.Type));
        
        case TDB_DataModel.ClassID.Var:
        case TDB_DataModel.ClassID.BitVar:
        case TDB_DataModel.ClassID.EnumVar:
          return Converters.SizeOfTypeID(v.Type);
        
        case TDB_DataModel.ClassID.Table:
          foreach(TDB_DataModel.VarDec vardec in VarDecs)
          {
            if (vardec.Name == v.Prelookup)
              return vardec.OrdArrayLen * Converters.SizeOfTypeID(v.Type);
          }
          messageWriter.Add(new Message(MessageCategory.Error, 
            string.Format("Could not follow prelookup '{0}' of table {1}", v.Prelookup, v.Name)));
          break;

        // Example: a Map whose SizeOfTypeID is 2, with row prelookup OrdArrayLen 8 and column
        // prelookup 16, is 8 × 16 × 2 = 256 bytes. This loop keeps the last match for each name,
        // whereas the Table case returns on the first.
        case TDB_DataModel.ClassID.Map:
          TDB_DataModel.VarDec rowLkup = null;
          TDB_DataModel.VarDec colLkup = null;
          foreach (TDB_DataModel.VarDec vardec in VarDecs)
          {
            // Row and column may name the same prelookup, so both are checked.
            if (vardec.Name == v.RowPrelookup)
              rowLkup = vardec;
            if (vardec.Name == v.ColPrelookup)
              colLkup = vardec;
          }
          if (rowLkup == null)
            messageWriter.Add(new Message(MessageCategory.Error,
              string.Format("Could not follow row prelookup '{0}' of table {1}", v.RowPrelookup, v.Name)));
          else if (colLkup == null)
            messageWriter.Add(new Message(MessageCategory.Error,
              string.Format("Could not follow column prelookup '{0}' of table {1}", v.ColPrelookup, v.Name)));
          else
            return (uint)(rowLkup.OrdArrayLen * colLkup.OrdArrayLen * Converters.SizeOfTypeID(v.Type));
          break;

        case TDB_DataModel.ClassID.OrdArray:
          return v.OrdArrayLen * Converters.SizeOfTypeID(v.Type);

        case TDB_DataModel.ClassID.Text:
          return v.TextLen;

        default:
          messageWriter.Add(new Message(MessageCategory.Error,
            string.Format("Unable to determine size of {0} with class {1}", v.Name, v.Class)));
          break;
      }
      return 0u;
    }

    #endregion

    /// <summary>
    /// Stamps the output with its full path, the generator's file name and file version, and the
    /// current local time and year; the output therefore differs on every run.
    /// </summary>
    private static void GenerateHeader(StringBuilder sb, string filename, XmlMessageWriter messageWriter)
		{
			var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			var exeName = Path.GetFileNameWithoutExtension(versionInfo.FileName);

			sb.AppendFormat(
@"
/* file: {0} */
/* Generated by {1} */
/* Version: {2} */
/* At: {3} */
/* Copyright: {4} Obtanix. */
", Path.Combine(Options.OutputPath, filename), exeName, versionInfo.FileVersion, DateTime.Now.ToString(), DateTime.Now.Year);
			sb.AppendLine();
			sb.AppendLine();
		}

		/// <summary>
		/// Core output function, provides file i/o and console output based on the content provided
		/// and generator options.
		/// </summary>
		private static void Write(StringBuilder sb, string outputPath, IMessageCollector messageWriter)
		{
			// The log records the path before File.WriteAllText creates or overwrites the file, so
			// a failed write still shows which file was attempted.
			if (string.IsNullOrEmpty(outputPath))
				throw new ArgumentNullException("outputPath");

			if (messageWriter != null)
			{
				messageWriter.Add(new Message(MessageCategory.Detail, "Saving Output file: " + outputPath));
			}

			File.WriteAllText(outputPath, sb.ToString());
		}

		/// <summary>
		/// Displays this executable's help file
		/// </summary>
		private static void ShowUsage()
		{
			// Options.Help is printed as is. -help does not stop the run, so Main still goes on to
			// its own argument checks afterwards.
			Console.Write(Options.Help);
		}
	}
}
