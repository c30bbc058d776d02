using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// Constructs device driver
    /// </summary>
    public class Factory : ILBandFactory
    {
        #region ILBandFactory Members

        public event FactoryCompletionHandler CreationComplete;

        /// <summary>
        /// Name of L-Band Device
        /// </summary>
        public string Name
        {
            get { return "SEPTENTRIO"; }
        }

        /// <summary>
        /// Instantiate the driver
        /// </summary>
        public void Create()
        {
            // create the component - containing settings - first
            LBR1Component component = new LBR1Component(101);

            // now create the business layer
            LBR1Driver driver = new LBR1Driver(component);

            // tell everyone we're done
            FactoryCompletionHandler handler = CreationComplete;
            if (handler != null)
            {
                handler(this, new LBandFactoryResult(driver, component));
            }
        }

        #endregion
    }
}
