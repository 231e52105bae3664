/*
 * Opens one SID and prints its header and every descriptor section, each sorted. With a second
 * path, both documents stay open while Compare reports each parameter difference to
 * PrintingCallback. Only a FormatException is caught, giving exit code 2; a missing argument gives
 * 1 and success gives 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace ObtanixSidExample
{
    /// <summary>
    /// Loads a SID (plain XML or the compressed form SidXmlCompressor writes), lists its
    /// descriptors, and with a second SID prints the parameters added, removed and changed.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ObtanixSidExample.exe <sid> [<other sid>]");
                return 1;
            }

            // Only FormatException is handled here; any other exception leaves Main unhandled.
            try
            {
                using (var sid = new SidDocument(args[0]))
                {
                    List(sid);
                    if (args.Length > 1)
                    {
                        // other is opened inside sid's using block, so both documents are still
                        // open during Compare and both are disposed afterwards.
                        using (var other = new SidDocument(args[1]))
                        {
                            Console.WriteLine();
                            Console.WriteLine("Differences from {0} to {1}:", args[0], args[1]);
                            // sid is the reference and other the compared document: parameters
                            // only in other are reported as added, and those only in sid as
                            // removed.
                            sid.Compare(other, new PrintingCallback());
                        }
                    }
                }
            }
            catch (FormatException e)
            {
                // The inner exception's message is appended only when there is one, so the line
                // still prints when the FormatException has no cause.
                Console.Error.WriteLine("ERROR: {0} {1}", e.Message, e.InnerException == null ? string.Empty : e.InnerException.Message);
                return 2;
            }

            return 0;
        }

        private static void List(SidDocument sid)
        {
            Console.WriteLine("{0} ({1}), schema {2}, identifier {3}", sid.Specification, sid.ApplicationDescription, sid.SidSchema, sid.Identifier);
            Console.WriteLine("Non-volatile protocol {0}, save function {1}, XCP MaxCto {2} MaxDto {3}, seed-and-key library {4}",
                sid.NonVolatileProtocol, sid.NonVolatileSaveProtocolFunctionName,
                sid.XcpApplicationProtocolConfiguration.MaxCto, sid.XcpApplicationProtocolConfiguration.MaxDto,
                sid.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath);

            // Parameters and arrays share the Describe format, since both collections are cast to
            // ParameterDescriptor.
            Section("Parameters", sid.ParameterDescriptors.Values.Cast<ParameterDescriptor>().Select(Describe));
            Section("Arrays", sid.ArrayDescriptors.Values.Cast<ParameterDescriptor>().Select(Describe));
            Section("Lookup tables", sid.LookupTableDescriptors.Values.Cast<LookupTableDescriptor>()
                .Select(t => string.Format("{0}: {1} -> {2}, points from {3}", t.Name, t.Input.Name, t.Output.Name, t.NumberInputParamRef)));
            Section("Constants", sid.ConstantDescriptors.Values.Cast<ConstantDescriptor>()
                .Select(c => string.Format("{0}: {1} = {2}", c.Name, c.DataTypeDescriptor, c.Value)));
            // This collection needs no Cast; its values already expose Structure and InitialValue.
            Section("Structure items", sid.StructureParameterDescriptors.Values
                .Select(s => string.Format("{0}: {1} ({2} bytes), {3}, initial {4}", s.Name, s.Structure, s.Structure.ByteCount, s.CommunicationProperties, s.InitialValue)));
            Section("Functions", sid.FunctionDescriptors.Values.Cast<IFunctionDescriptor>()
                .Select(f => string.Format("{0}: {1}", f.Name, f.GetType().Name)));
            Section("Groups", sid.GroupDescriptors.Values.Cast<GroupDescriptor>()
                .Select(g => string.Format("{0}: {1}", g.Name, string.Join(", ", g.ParameterNames))));
            Section("Event status", sid.EventStatusDescriptors.Values.Cast<EventStatusDescriptor>()
                .Select(e => string.Format("{0}: events of {1}, {2}", e.Name, e.Enumeration, e.CommunicationProperties)));
            Section("Logic managers", sid.LogicManagerDescriptors.Values.Cast<LogicManagerDescriptor>()
                .Select(l => string.Format("{0}: {1} rules, {2} -> {3}, {4}", l.Name, l.RuleCount, l.Inputs, l.Outputs, l.CommunicationProperties)));
            // This collection is enumerated directly rather than through Values.
            Section("Command security levels", sid.CommandSecurityLevelDescriptors
                .Select(c => string.Format("{0}: level {1}", c.Name, c.Level)));
            // A missing security descriptor or level list becomes an empty array, so the section
            // still prints with a count of 0.
            Section("Security levels", (sid.SecurityDescriptor == null || sid.SecurityDescriptor.SecurityLevels == null
                    ? new SecurityLevelDescriptor[0] : sid.SecurityDescriptor.SecurityLevels)
                .Select(l => string.Format("{0}: {1}", l.Number, l.Name)));
        }

        /// <summary>
        /// The range part appears only when Minimum is set; Inclusive chooses the bracket. A
        /// minimum of 0 inclusive and a maximum of 10 exclusive prints ", range [0..10)".
        /// </summary>
        private static string Describe(ParameterDescriptor p)
        {
            return string.Format("{0}: {1} ({2} bytes), {3}, {4}{5}, security r{6}/w{7}{8}{9}{10}",
                p.Name, p.DataTypeDescriptor, p.DataTypeDescriptor.ByteCount, p.CommunicationProperties, p.Access,
                p.IsHidden ? " hidden" : string.Empty, p.ReadSecurityLevel, p.WriteSecurityLevel,
                p.InitialValue == null ? string.Empty : ", initial " + p.InitialValue,
                p.Minimum == null ? string.Empty : string.Format(", range {0}{1}..{2}{3}",
                    p.Minimum.Inclusive ? "[" : "(", p.Minimum.ConstantValue, p.Maximum.ConstantValue, p.Maximum.Inclusive ? "]" : ")"),
                string.IsNullOrEmpty(p.Units) ? string.Empty : " " + p.Units);
        }

        /// <summary>
        /// Lines are sorted with ordinal comparison, so the output does not depend on dictionary
        /// order or culture. ToList evaluates the Select once, for both the count and the lines.
        /// </summary>
        private static void Section(string title, IEnumerable<string> lines)
        {
            var sorted = lines.OrderBy(line => line, StringComparer.Ordinal).ToList();
            Console.WriteLine("{0} ({1}):", title, sorted.Count);
            sorted.ForEach(line => Console.WriteLine("  " + line));
        }

        /// <summary>
        /// The padding after "added" makes all three labels eight characters wide, so the names
        /// line up.
        /// </summary>
        private class PrintingCallback : ISidDifferencesCallback
        {
            public void ParameterRemoved(IParameterDescriptor referenceParameterDescriptor)
            {
                Console.WriteLine("  removed {0}", referenceParameterDescriptor.Name);
            }

            public void ParameterAdded(IParameterDescriptor otherParameterDescriptor)
            {
                Console.WriteLine("  added   {0}", otherParameterDescriptor.Name);
            }

            public void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceType> differences)
            {
                // Joining the difference values writes each enum name, separated by commas.
                Console.WriteLine("  changed {0}: {1}", referenceParameterDescriptor.Name, string.Join(", ", differences));
            }
        }
    }
}
