/*
 * Contract for a query set by Resource, Behavior and Module strings; Run returns a string.
 */
namespace MotoCoderQuery
{
    public interface IOptionsQuery
    {
        string Resource { get; set; }
        string Behavior { get; set; }
        string Module { get; set; }
        string Run();
    }
}
