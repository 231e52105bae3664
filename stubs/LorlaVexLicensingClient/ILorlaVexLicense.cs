// STAND-IN for the maker's licence interface (LorlaVex.Interfaces.Developer), part of the refusing
// licensing-client stand-in: nothing here implements it, because no licence is ever handed out.
namespace LorlaVex.Interfaces.Developer
{
    /// <summary>
    /// A licence found on the token; only its name is read.
    /// </summary>
    public interface ILorlaVexLicense
    {
        string Name { get; }
    }
}
