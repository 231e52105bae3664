/*
 * Contract for a query set by Resource and Module strings; Run returns a string.
 */
namespace MotoCoderQuery
{
    public interface IBehaviorQuery
    {
        string Resource { get; set; }
        string Module { get; set; }
        string Run();
    }
}
