/*
 * Declares a Prism pub-sub event that carries a string, and a publisher that sends a message
 * through an injected event aggregator to that event's subscribers.
 */
using Prism.Events;

namespace QuaveTro.CPanSouShen
{
    public  class MyEvent : PubSubEvent<string> { }



    public class PublisherModule
    {
        private readonly IEventAggregator _eventAggregator;

        public PublisherModule(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }
        public void PublishMessage(string message)
        {
            _eventAggregator.GetEvent<MyEvent>().Publish(message);
        }

    }
}
