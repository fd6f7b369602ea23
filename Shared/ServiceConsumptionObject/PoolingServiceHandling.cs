using System.ServiceModel;
using Brarenix.Musketeer.Shared.ACCSInterface;

namespace ServiceConsumptionObject
{
    /// <summary>
    /// Holds the WCF client of the AxTraxPro server's data service, at the "DataPooling" client
    /// endpoint of the program's configuration. A faulted or closed channel is replaced on the next access.
    /// </summary>
    public class PoolingServiceHandling
    {
        private static ChannelFactory<IDataPooling> factory;

        private IDataPooling channel;

        public static PoolingServiceHandling Instance { get; } = new PoolingServiceHandling();

        public IDataPooling _service
        {
            get
            {
                lock (this)
                {
                    var state = ((ICommunicationObject)channel)?.State;
                    if (state == null || state == CommunicationState.Faulted || state == CommunicationState.Closed)
                    {
                        factory = factory ?? new ChannelFactory<IDataPooling>("DataPooling");
                        channel = factory.CreateChannel();
                        // Opened here, under the lock, so that concurrent first calls find it open.
                        ((ICommunicationObject)channel).Open();
                    }
                    return channel;
                }
            }
        }
    }
}
