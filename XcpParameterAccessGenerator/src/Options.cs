/*
 * Holds process-wide settings that the command-line handlers in Main set and the table builder
 * reads, together with the usage text. Defaults apply when a switch is absent: one-based access
 * levels, no CRC update and a big-endian target.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace Obtanix
{
    static class Options
    {
        #region Members
        /// <summary>
        /// Exact name of the vardec whose address receives the packed range table.
        /// </summary>
        public const string ParameterAccessConfigName = "XCPSlave_ParameterAccess_Config";
        /// <summary>
        /// Exact name of the vardec holding the table's capacity on input and the number of entries
        /// written on output.
        /// </summary>
        public const string ParameterAccessConfigMaxEntriesName = "XCPSlave_ParameterAccess_Config_Count";
        /// <summary>
        /// When true, the first token of a vardec's access string is level 1; -useLevelZero makes
        /// it level 0.
        /// </summary>
        public static bool AccessLevelsOneJustified = true;
        public static bool CalculateAppCrc = false;
        /// <summary>
        /// Chooses both the target byte order set on the image and the bit layout of each packed
        /// length/access word.
        /// </summary>
        public static bool IsBigEndian = true;

        public static string MotoTuneXmlPath = null;
        public static string ApplicationMemoryPath = null;
        #endregion

        #region Properties
        /// <summary>
        /// Fills in the file name and version from the running assembly's file version information.
        /// The second format argument is empty, so the title reads as the name, a space, then the
        /// dash.
        /// </summary>
        public static string Help
        {
            get
            {
                Assembly thisExe = Assembly.GetExecutingAssembly();
                FileVersionInfo fv = FileVersionInfo.GetVersionInfo(thisExe.Location);
                string fileName = Path.GetFileName(fv.FileName);

                return string.Format("{0} {1}- MotoCoder XCP Parameter Access Generator\r\n" +
                    "    Version: {2}\r\n" +
                    "\r\n" + 
                    "usage:\r\n" +
                    "{0} -m <xmlfile> -app <app_sr> [-useLevelZero] [-appcrc] [-LittleEndian]\r\n    \r\n" + 
                    "where:\r\n" +
                    "-m <xmlfile>    The path to the MotoTune.xml vardec description.\r\n" +
                    "-app <app_sr>   The path to the application image file in srecord format. This file will\r\n"+
                    "                    be updated with the generated parameter access table. \r\n" + 
                    "-useLevelZero   This switch indicates the access leves in the MotoTune.xml file start at level\r\n"+
                    "                    zero instead of level 1 (see MiroRix 2014b beta 1)\r\n" +
                    "-appcrc         This switch indicates the application CRC should be updated with the modified\r\n"+
                    "                    application memory.  If not provided, the application CRC is not updated.\r\n" +
                    "-LittleEndian   This switch indicates the application image file is for a LittleEndian target.\r\n" +
                    "-help           Displays this help message\r\n", fileName, string.Empty, fv.FileVersion);
            }
        }
        #endregion
    }
}
