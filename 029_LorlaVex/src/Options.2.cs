using System.Collections.Generic;

namespace LorlaVex
{
    public class Options
    {
        public static string SourcePath { get; set; }
        public static string ElfPath { get; set; }
        public static string OutputPath { get; set; }
        /// <summary>
        /// Filled by the InitialisedRAM switch; empty means no RAM-to-flash mapping is applied.
        /// </summary>
        public static List<InitializedRam> InitializedRamSections = new List<InitializedRam>();
        public static string Help
        {
            get
            {
                string program = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                // Text shown before the error when an input path is missing; the names in the
                // example are section names looked up in the ELF.
                string help =
                    program + @" [options] [- InitialisedRAM=[.DataRAMAddr, .DataFlAddr]*]
[options] :
  -i<path>    Path to input file (./symbols.xml)
  -e<path>    Path to elf file (./tmx.out)
  -o<path>    Path to output file (./symbols.xml)
- InitialisedRAM :
 a list of index pairs for where InitializedRAM sections 
 in the ELF file are located, followed by their flash (LoadPhysAddr)
 counterparts.
 Example ( default ) :
- InitialisedRAM=.DataRAMAddr, .DataFlAddr
                    ";
                return help;
            }
        }

    }
}
