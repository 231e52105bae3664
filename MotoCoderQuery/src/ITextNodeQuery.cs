/*
 * Contract for a query set by a Module and an XPath string; Run returns a string.
 */
namespace MotoCoderQuery
{
    public interface ITextNodeQuery
    {
        string Module { get; set; }
        string XPath { get; set; }
        string Run();
    }
}
