using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.AppDefn;

namespace Lorlerix.API.CorrectionDevice
{
	using Lorlerix.API.Device;

	/// <summary>
	/// Common interface of a LBand Component
	/// </summary>
    public class LBandComponent : Component
    {
        /// <summary>
        /// The IO node carries raw bytes both ways, and the output node carries decoded messages.
        /// </summary>
        public LBandComponent(int threadID) : base(threadID) {
            bytesIO = AddIONode<IXMETRA.IO.Bytes>();
            infoOut = AddOutputNode<ILBandMessage>();
		}
        IXMETRA.AppDefn.Node<IXMETRA.IO.Bytes> bytesIO;
		public IXMETRA.AppDefn.Node<IXMETRA.IO.Bytes> BytesIO { get { return bytesIO; } }
        IXMETRA.AppDefn.Node<ILBandMessage> infoOut;
        public IXMETRA.AppDefn.Node<ILBandMessage> InfoOut { get { return infoOut; } }
		/// <summary>
		/// Only the message content goes out as bytes; any other fields of the message are not
		/// sent.
		/// </summary>
		public void SendMessage(IMessage message) {
			BytesIO.Send(message.Content);
        }
    }

    /// <summary>
    /// Completion event argument structure
    /// </summary>
    public class LBandFactoryResult
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="LBandFactoryResult"/> class.
        /// </summary>
        /// <param name="driver">The driver.</param>
        /// <param name="component">The component.</param>
        public LBandFactoryResult(ILBandDriver driver, LBandComponent component)
        {
            Driver = driver;
            Component = component;
        }

        /// <summary>
        /// Gets the driver.
        /// </summary>
        /// <value>The driver.</value>
        public ILBandDriver Driver { get; private set; }
        /// <summary>
        /// Gets the component.
        /// </summary>
        /// <value>The component.</value>
        public LBandComponent Component { get; private set; }
    }

    /// <summary>
    /// Main class
    /// </summary>
    public class LBandIndustry
    {
        FactoryCompletionHandler creationComplete;
        /// <summary>
        /// Occurs when creation complete.
        /// </summary>
        public event FactoryCompletionHandler CreationComplete
        {
            add { creationComplete += value; }
            remove { creationComplete -= value; }
        }
        List<ILBandFactory> factories;

        /// <summary>
        /// Initialises a new instance of the <see cref="LBandIndustry"/> class.
        /// </summary>
        public LBandIndustry()
        {
            factories = new List<ILBandFactory>();
        }

        /// <summary>
        /// Adds a new factory
        /// </summary>
        /// <param name="newFactory">The new factory.</param>
        public void Add(ILBandFactory newFactory)
        {
            // remove old factory of same name
            List<ILBandFactory> copyOfFactories = new List<ILBandFactory>(factories);
            foreach (ILBandFactory factory in copyOfFactories)
                if (newFactory.Name.Equals(factory.Name, StringComparison.OrdinalIgnoreCase)) factories.Remove(factory);
            // add the new one
            newFactory.CreationComplete += new FactoryCompletionHandler(RelayEvent);
            factories.Add(newFactory);
        }

        /// <summary>
        /// Attempts to create a driver using the named factory
        /// </summary>
        /// <param name="name">The name of the factory.</param>
        /// <returns></returns>
        public bool Create(string name)
        {
            // Every factory with a matching name is asked to create; the first exception returns
            // false.
            foreach (ILBandFactory f in factories)
                if (name.Equals(f.Name, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        f.Create();
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            // Also returns true when no factory matches the name, so true does not mean anything
            // was created.
            return true;
        }

        /// <summary>
        /// Resets the event handlers for creation events
        /// </summary>
        public void Reset()
        {
            // Unsubscribes the relay from every factory, but the factories stay in the list.
            foreach (ILBandFactory f in factories)
                f.CreationComplete -= new FactoryCompletionHandler(RelayEvent);
        }

        private void RelayEvent(ILBandFactory factory, LBandFactoryResult result)
        {
            if (creationComplete != null)
                creationComplete(factory, result);
        }
    }
}
