namespace Obtanix.Sid
{
    /// <summary>
    /// How a device is told to store written values in non-volatile memory.
    /// </summary>
    public enum NonVolatileProtocolType
    {
        None,
        ServlinkSaveValues,
        NonVolatileGroup,
        LegacyNonVolatileGroup1,
        LegacyNonVolatileGroup2,
        LegacyNonVolatileGroup3,
    }
}
