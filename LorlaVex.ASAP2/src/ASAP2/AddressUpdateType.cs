/*
 * Address update modes chosen with -u; None creates no updater.
 */
namespace LorlaVex.ASAP2
{
    public enum AddressUpdateType
    {
        None,
        VirtualCalSpace
    }
}
