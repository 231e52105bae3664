// Stand-in for NAnt's NAnt.Core.Level (the NAnt host is not served by any registry).
namespace NAnt.Core {
    /// <summary>Message levels, lowest first; a message shows when its level is at or above a threshold.</summary>
    public enum Level {
        Debug = 1000,
        Verbose = 2000,
        Info = 3000,
        Warning = 4000,
        Error = 5000,
        None = 9999
    }
}
