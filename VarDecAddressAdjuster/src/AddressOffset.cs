/*
 * Holds an inclusive online-address range and the signed offset applied to addresses inside it.
 */
namespace Obtanix
{
  public class AddressOffset
  {
    public uint Start;
    public uint End;
    public int Offset;
  }
}
