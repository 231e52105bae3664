/*
 * Severity of a log message, from Error down to Detail.
 */
namespace LorlaVex.ASAP2
{
    public enum MessageCategory
    {
        Error,
        Warning,
        Detail,
    }
}
