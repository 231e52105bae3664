namespace LorlaVex.Elf.Parser {
    using System;
    using System.IO;
    using LorlaVex.Elf.DataModel;

    /// <summary>The main program class.</summary>
    internal class Program {
        /// <summary>Main entry point for the application.</summary>
        /// <param name="args">Arguments to parse.</param>
        private static void Main(string[] args) {
            // Separate the command line arguments into individual options.
            CommandLineParser parser = new CommandLineParser(Environment.CommandLine);
            // Case-insensitive matching lets -I and -HELP reach the same handlers as their
            // lowercase forms.
            parser.CaseInsensitive = true;

            // Add all switch handlers to the command line parser.
            parser.AddSwitch("i", new SimpleSwitchHandler(SourceElfSwitch));
            // Switches fire in command-line order, so -o only overrides the default output path
            // when it comes after -i; an -o given before -i is kept, since -i only fills an empty
            // path.
            parser.AddSwitch("o", new SimpleSwitchHandler((@switch, value) => Options.OutputPath = value));
            // Asking for help does not stop the run; without -i the usage text shows a second time
            // together with the error.
            parser.AddSwitch("help", new SimpleSwitchHandler((@switch, value) => ShowUsage()));
            parser.AddSwitch("incl_sect_bin", new SimpleSwitchHandler((@switch, value) => Options.IncludeSectionBinary = true));
            parser.AddSwitch("compilation_unit_variables", new SimpleSwitchHandler(CompilationUnitVariablesSwitch));


            // Crawl over the command line, firing events for each command line switch, in case-insensitive manner.
            try {
                parser.Parse();
            } catch (Exception e) {
                Console.Error.WriteLine(e.Message);
                Environment.ExitCode = 1;
                return;
            }

            // See if we have what we need to keep going.
            if (string.IsNullOrEmpty(Options.SourcePath)) {
                // They forgot to provide us with the path to a source ELF file or we couldn't find it.
                ShowUsage();

                Console.Error.WriteLine("\nPlease provide the path to an ELF file.\n");

                Environment.ExitCode = 1;
                return;
            }

            ElfReader reader = new ElfReader();
            reader.IncludeSectionBinary = Options.IncludeSectionBinary;
            Document document = reader.Parse(Options.SourcePath, Options.CUVariablesIncludeDefined);
            // OutputPath is always set by this point, since a valid -i fills it when it is empty.
            document.Save(Options.OutputPath);
        }

        /// <summary>Used to handle the -i switch (Source ELF File).</summary>
        /// <param name="switch">The switch that triggered this call.</param>
        /// <param name="value">The ELF file path.</param>
        private static void SourceElfSwitch(string @switch, string value) {
            // A missing file is reported here without stopping the parse; Main then fails on the
            // empty SourcePath.
            if (!File.Exists(value)) {
                Console.Error.WriteLine("{0} does not exist", value);
            } else {
                Options.SourcePath = value;

                // If the output path wasn't set, default it to the same as the input file.
                if (string.IsNullOrEmpty(Options.OutputPath)) {
                    Options.OutputPath = value + ".xml";
                }
            }
        }

        /// <summary>Used to handle the -compilation_unit_variables switch.</summary>
        /// <param name="switch">The switch that triggered this call.</param>
        /// <param name="value">Value corresponding to what kind of compilation unit vars to include.</param>
        private static void CompilationUnitVariablesSwitch(string @switch, string value) {
            // The value is lowered so any letter case is accepted, matching the case-insensitive
            // switch names.
            value = value.ToLower();
            if (value == "include_all") {
                Options.CUVariablesIncludeDefined = false;
            } else {
                if (value == "include_defined_only") {
                    Options.CUVariablesIncludeDefined = true;
                } else {
                    // Passing the switch name as the parameter name ties the error to the switch
                    // that was given.
                    throw new ArgumentException("Unrecognized option: " + value, @switch);
                }
            }
        }



        /// <summary>Displays application usage to the command line.</summary>
        private static void ShowUsage() {
            Console.Write(Options.Help);
        }
    }
}
