namespace LorlaVex
{
    /// <summary>
    /// Stores the online and offline addresses for initialized ram
    /// </summary>
    internal class InitializedRam
    {
        /// <summary>
        /// Names the online memory section whose addresses are aliased to the offline section.
        /// </summary>
        public string OnlineSectionName;
        public string OfflineSectionName;
    }
}
