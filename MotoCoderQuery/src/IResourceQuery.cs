/*
 * Contract for a query set by Behavior and Module strings; Run returns a string.
 */
namespace MotoCoderQuery
{
    public interface IResourceQuery
    {
        string Behavior { get; set; }
        string Module { get; set; }
        string Run();
    }
}
