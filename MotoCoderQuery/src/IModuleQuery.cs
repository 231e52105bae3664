/*
 * Contract for a query set by a ModulePattern string; Run returns a string.
 */
namespace MotoCoderQuery
{
    public interface IModuleQuery
    {
        string ModulePattern { get; set; }
        string Run();
    }
}
