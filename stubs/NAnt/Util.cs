// Stand-in for NAnt's NAnt.Core.Util helpers, NAntTask and the two namespaces 043 only imports
// (the NAnt host is not served by any registry).
using System.IO;

namespace NAnt.Core.Util {
    public static class FileUtils {
        public static string CombinePaths(string path1, string path2) {
            return Path.Combine(path1, path2);
        }
    }

    public static class StringUtils {
        public static bool IsNullOrEmpty(string value) {
            return string.IsNullOrEmpty(value);
        }
    }
}

namespace NAnt.Core.Tasks {
    using NAnt.Core.Attributes;

    /// <summary>
    /// &lt;nant&gt; runs a target of another build file; this stand-in runs no build files, so it runs
    /// the target named DefaultTarget of its own project.
    /// </summary>
    [TaskName("nant")]
    public class NAntTask : Task {
        [TaskAttribute("target")]
        public string DefaultTarget { get; set; }

        protected override void ExecuteTask() {
            Project.Execute(DefaultTarget);
        }
    }
}

namespace NAnt.Core.Configuration {
    // 043 imports this namespace and uses nothing from it.
    internal static class ImportedOnly {
    }
}

namespace NAnt.Core.Logging {
    // 043 imports this namespace and uses nothing from it.
    internal static class ImportedOnly {
    }
}
