namespace Obtanix.Sid
{
    /// <summary>
    /// The access values of older versions, where hiding was part of the access type;
    /// AccessTypeFunctions.FixLegacyAccessType splits them into an AccessType and a hidden flag.
    /// </summary>
    public enum LegacyAccessType
    {
        ReadOnly,
        ReadWrite,
        HiddenRead,
        HiddenWrite,
        DeviceOnlyWrite,
        DeviceOnlyHiddenWrite,
    }
}
