/*
 * Sink that accepts log messages one at a time or in batches.
 */
namespace LorlaVex.ASAP2
{
    using System.Collections.Generic;

    public interface IMessageCollector
    {
        void Add(IMessage msg);

        void AddRange(ICollection<IMessage> messages);
    }
}
