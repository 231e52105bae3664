// Stand-in for NAnt's NAnt.Core.Types (FileSet, Option, Argument and their collections); the NAnt
// host is not served by any registry.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;

namespace NAnt.Core.Types {
    /// <summary>
    /// Files and directories picked by include patterns ("*", "?", "**") under BaseDirectory, plus
    /// AsIs names that are passed on unchanged (such as a bare library name).
    /// </summary>
    public class FileSet {
        private readonly StringCollection _includes = new StringCollection();
        private readonly StringCollection _asIs = new StringCollection();

        public DirectoryInfo BaseDirectory { get; set; }

        public StringCollection Includes { get { return _includes; } }

        public StringCollection AsIs { get { return _asIs; } }

        /// <summary>Full paths of the matching files, followed by the AsIs names.</summary>
        public StringCollection FileNames {
            get {
                StringCollection names = Scan(false);
                foreach (string name in _asIs) {
                    names.Add(name);
                }
                return names;
            }
        }

        /// <summary>Full paths of the matching directories.</summary>
        public StringCollection DirectoryNames {
            get { return Scan(true); }
        }

        private StringCollection Scan(bool directories) {
            StringCollection found = new StringCollection();
            string baseDir = BaseDirectory == null ? Directory.GetCurrentDirectory() : BaseDirectory.FullName;
            foreach (string include in _includes) {
                string pattern = include.Replace('\\', '/');
                // the part before the first wildcard segment is a plain directory
                string[] segments = pattern.Split('/');
                int fixedCount = 0;
                while (fixedCount < segments.Length && segments[fixedCount].IndexOfAny(new[] { '*', '?' }) < 0) {
                    fixedCount++;
                }
                string root = Path.GetFullPath(Path.Combine(baseDir, string.Join("/", segments, 0, fixedCount)));
                if (fixedCount == segments.Length) {
                    if (directories ? Directory.Exists(root) : File.Exists(root)) {
                        Add(found, root);
                    }
                    continue;
                }
                if (!Directory.Exists(root)) {
                    continue;
                }
                string rest = string.Join("/", segments, fixedCount, segments.Length - fixedCount);
                Regex match = new Regex("^" + Regex.Escape(rest).Replace(@"\*\*/", "(.*/)?").Replace(@"\*\*", ".*")
                    .Replace(@"\*", "[^/]*").Replace(@"\?", "[^/]") + "$");
                SearchOption depth = rest.Contains("/") ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                List<string> entries = new List<string>(directories
                    ? Directory.GetDirectories(root, "*", depth)
                    : Directory.GetFiles(root, "*", depth));
                entries.Sort(System.StringComparer.Ordinal);
                foreach (string entry in entries) {
                    string relative = entry.Substring(root.Length).TrimStart('/', '\\').Replace('\\', '/');
                    if (match.IsMatch(relative)) {
                        Add(found, entry);
                    }
                }
            }
            return found;
        }

        private static void Add(StringCollection found, string path) {
            if (!found.Contains(path)) {
                found.Add(path);
            }
        }
    }

    /// <summary>A name/value option; IfDefined and UnlessDefined hold the evaluated if/unless conditions.</summary>
    public class Option {
        private bool _ifDefined = true;

        public string OptionName { get; set; }
        public string Value { get; set; }

        public bool IfDefined {
            get { return _ifDefined; }
            set { _ifDefined = value; }
        }

        public bool UnlessDefined { get; set; }
    }

    public class OptionCollection : Collection<Option> {
        /// <summary>The first option of that name, or null.</summary>
        public Option this[string name] {
            get {
                foreach (Option option in this) {
                    if (option.OptionName == name) {
                        return option;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>A piece of the command line, passed on as written.</summary>
    public class Argument {
        public Argument() {
        }

        public Argument(string value) {
            Value = value;
        }

        public string Value { get; set; }

        public override string ToString() {
            return Value;
        }
    }

    public class ArgumentCollection : Collection<Argument> {
    }
}
