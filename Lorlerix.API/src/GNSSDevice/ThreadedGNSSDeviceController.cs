/*
 * Wraps a GNSS device controller so that its watchdog, module, control and observation are reached
 * through threaded wrappers. Each wrapper is given both the device timer of an internal
 * TimerThread and a caller-supplied local timer. A derived class must call Init with the
 * controller and local timer; until then the wrapper properties are null. Init copies the
 * controller's position features into a fresh Position, seeds the threaded observation with it,
 * and only then starts the thread.
 */
namespace Lorlerix.API.GNSSDevice
{
    using IXMETRA;
    using Lorlerix.API;
	using Lorlerix.API.GNSSDevice;
	using Lorlerix.API.Device;

    /// <summary>
    /// A wrapper around a GNSS device and GNSS device controller to make them both work in a threaded way
    /// </summary>
    public class ThreadedGNSSDeviceController : IGNSSDeviceController, IGNSSDevice
    {
        private TimerThread thread;
        private Timer localThread;

		ThreadedModule module;
        ThreadedControl control;
        ThreadedObservation observation;
        ThreadedWatchDog watchDog;
        IGNSSDeviceController controller;

		#region Construction

		public ThreadedGNSSDeviceController(string name)
		{
			// The thread is named after the device and created at AboveNormal priority with a 20
			// ms value, but it is not started until Init runs.
			thread = new TimerThread(name, TimerPriority.AboveNormal, 20.0 /* msec */);
		}
        protected void Init(IGNSSDeviceController _controller, Timer _localThread, string host, int port)
		{
			localThread = _localThread;
			controller = _controller;
            // replace the device's helper classes
            watchDog = new ThreadedWatchDog(controller.WatchDog, thread.TheTimer, localThread);
            module = new ThreadedModule(controller.Module, thread.TheTimer, localThread);
            control = new ThreadedControl(controller.Control, thread.TheTimer, localThread);
            observation = new ThreadedObservation(controller.Observation, thread.TheTimer, localThread);
            IPositionFeatures features = controller.Observation.Position.Features;
			Position position = new Position();
			// Features are cloned and added once per TypeID, so a type repeated in the source
			// keeps only its first instance.
			foreach (IPositionFeature feature in features)
			{
                if (position.Features.Find(feature.TypeID) == null) position.AddFeature(feature.Clone());
			}
			observation.UpdatePosition(position);
            // start the thread
            thread.Start();
		}

		#endregion

		#region Properties

		public IXMETRA.Timer LocalThread
		{
			get
			{
				return localThread;
			}
		}
        public IXMETRA.Timer DeviceThread
		{
			get
			{
				return thread.TheTimer;
			}
		}
        public IOemSixModuleInformation Module
		{
			get
			{
                return module;
			}
		}
		public IControl Control
		{
			get
			{
                return control;
			}
		}
        public IObservation Observation
		{
			get
			{
                return observation;
			}
		}
        
        #endregion

		#region IGndDevice Methods

        public IPosition Position
        {
            get { return observation.Position; }
        }

        /// <summary>
        /// The explicit IGNSSDevice view hands out the same control object, typed as
        /// IControlViewer.
        /// </summary>
        IControlViewer IGNSSDevice.Control
		{
			get
			{
                return control;
			}
		}
        public IWatchDog WatchDog
        {
            get { return watchDog; }
        }
        #endregion
    }
}
