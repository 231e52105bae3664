/*
 * Step that rewrites addresses in an A2l model, reporting through a collector.
 */
namespace LorlaVex.ASAP2
{
    using LorlaVex.ASAP2.DataModel;

    public interface IAddressUpdate
    {
        A2l A2l { get; set; }

        IMessageCollector MessageManager { get; set; }

        void Update();
    }
}
