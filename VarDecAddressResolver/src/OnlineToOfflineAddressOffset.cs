namespace LorlaVex
{
    /// <summary>
    /// Stores the start, end, and offset values of an online to offline address alias
    /// </summary>
    public class OnlineToOfflineAddressOffset
    {
        /// <summary>
        /// Start and End bound an online address range; Offset is signed because the offline
        /// address may lie below or above it.
        /// </summary>
        public ulong Start;
        public ulong End;
        public long Offset;
    }
}
