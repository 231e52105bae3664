/*
 * A log entry with a category, a timestamp and its text.
 */
using System;
namespace LorlaVex.ASAP2
{
    public interface IMessage
    {
        MessageCategory Category { get; set; }

        DateTime TimeStamp { get; set; }

        string Text { get; set; }
    }
}
