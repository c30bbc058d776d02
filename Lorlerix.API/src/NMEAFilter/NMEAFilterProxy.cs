using System.Collections.Generic;

using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.API.NMEAFilter
{
    /// <summary>
    /// Main Proxy for the class
    /// </summary>
    public sealed class NMEAFilterProxy
    {
        /// <summary>
        /// Built during type initialisation, so the settings file is read or created the first time
        /// the proxy is touched.
        /// </summary>
        private static readonly NMEAFilterProxy instance = new NMEAFilterProxy();

        private NMEAFilter nmeaFilter;

        /// <summary>
        /// Constructor
        /// </summary>
        private NMEAFilterProxy()
        {
            nmeaFilter = new NMEAFilter();
        }

        /// <summary>
        /// Instance for this instance
        /// </summary>
        public static NMEAFilterProxy Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Initialisation for this instance
        /// </summary>
        public void Init()
        {
        }

        /// <summary>
        /// Get Subscribers in this instance
        /// </summary>
        /// <returns></returns>
        public List<ISubscriber> GetSubscribers()
        {
            return nmeaFilter.Subscribers;
        }

        /// <summary>
        /// Get subscriber at given index in subscribers collection
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ISubscriber GetSubscriber(int id)
        {
            // id is a position in the registration order, not a port or name; out of range throws.
            return this.nmeaFilter.Subscribers[id];
        }

        /// <summary>
        /// Process Message call to nmeaFilter
        /// </summary>
        /// <param name="msg"></param>
        public void ProcessMessage (string msg)
        {
            // Input may hold several lines and partial sentences; rejoining state persists between
            // calls.
            this.nmeaFilter.ParseMsg(msg);
        }

        /// <summary>
        /// Updates a subscriber list
        /// </summary>
        /// <param name="msgs"></param>
        /// <param name="sub"></param>
        public void UpdateNMEA(List<NMEAType> msgs, ISubscriber sub)
        {
        }
    }
}
