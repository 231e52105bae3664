/*
 * Contract for a query set by a Module string; Run returns a string.
 */
namespace MotoCoderQuery
{
    public interface IAllowedModulesQuery
    {
        string Module { get; set; }
        string Run();
    }
}
