/*
 * Wraps a module-information source so consumers read cached strings and a list of models instead
 * of querying the module, and receive change notifications on the local timer's thread. When a
 * module event fires, the matching handler reads the new value from the module and passes it to
 * localThread.Call, which later runs the paired On method. That method stores the value in its
 * cached field and then invokes the private delegate behind the public event. The cached fields
 * are written only by the constructor and the On methods, and the getters simply return them.
 */
using IXMETRA;
using Lorlerix.API.Device;

namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Caches module details and replays each change on the local timer's thread, reading the new
    /// value on the module's thread when the event fires.
    /// </summary>
    public class ThreadedModule : IOemSixModuleInformation
    {
        /// <summary>
        /// Values are captured before the handlers are attached, so a change raised between the two
        /// may not reach the cache until the next event.
        /// </summary>
        public ThreadedModule(IOemSixModuleInformation _module, Timer moduleTimer, Timer localTimer)
        {
            // The module reference is kept so that each handler can read the current value when
            // its event fires. localThread is the only timer stored, and every change is posted
            // through it.
            module          = _module;
            localThread     = localTimer;
            // The getters return these fields, so until a change event has been processed they
            // report the values read here.
            displayName     = module.DisplayName;
            serialNumber    = module.SerialNumber;
            firmwareVersion = module.FirmwareVersion;
            bootLoaderVersion = module.BootloaderVersion;
            model = module.Model;
            validModels = module.ValidModels;
            
            // event handlers
            module.DisplayNameChanged       += new DataUpdateHandler(HandleModuleDisplayNameChanged);
            // Each module event is wired to its own handler, and each handler forwards to a single
            // On method. There is no subscription for a decoder version.
            module.SerialNumberChanged      += new DataUpdateHandler(HandleModuleSerialNumberChanged);
            module.FirmwareVersionChanged   += new DataUpdateHandler(HandleModuleFirmwareVersionChanged);
            module.BootloaderVersionChanged += new DataUpdateHandler(HandleModuleBootloaderVersionChanged);
            module.ModelChanged             += new DataUpdateHandler(HandleModuleModelChanged);
            module.ValidModelsChanged       += new DataUpdateHandler(HandleModuleValidModelsChanged);
        }

        private void HandleModuleDisplayNameChanged()
        {
            // The new value is read here at event time and passed along, so the local thread never
            // reads from the module directly.
            localThread.Call<string>(OnDisplayNameChanged, module.DisplayName);
        }

        private void HandleModuleSerialNumberChanged()
        {
            localThread.Call<string>(OnSerialNumberChanged, module.SerialNumber);
        }

        private void HandleModuleFirmwareVersionChanged()
        {
            localThread.Call<string>(OnFirmwareVersionChanged, module.FirmwareVersion);
        }

        private void HandleModuleBootloaderVersionChanged()
        {
            localThread.Call<string>(OnBootLoaderVersionChanged, module.BootloaderVersion);
        }

        private void HandleModuleModelChanged()
        {
            localThread.Call<string>(OnModelChanged, module.Model);
        }

        private void HandleModuleValidModelsChanged()
        {
            // Whatever list the module returns at event time is handed over, and
            // OnValidModelsChanged replaces the cached list with it rather than merging the two.
            localThread.Call<System.Collections.Generic.List<string>>(OnValidModelsChanged, module.ValidModels);
        }
        
        /// <summary>
        /// Stored only in this wrapper; it is not taken from or passed to the wrapped module.
        /// </summary>
        public int Slot
        {
            get; set;
        }

        public string DisplayName
        {
            get { return displayName; }
        }

        public event DataUpdateHandler DisplayNameChanged
        {
            // Subscribers are stored in a private delegate rather than attached to the module, so
            // they fire only when an On method runs on the local thread. Removing a handler that
            // was never added leaves the delegate unchanged.
            add { displayNameChanged += value; }
            remove { displayNameChanged -= value; }
        }

        /// <summary>
        /// Runs through localThread.Call. The field is written before the delegate is invoked, so
        /// handlers that read DisplayName see the new value. The null check skips the invocation
        /// when nobody is subscribed, and every On method below follows the same pattern.
        /// </summary>
        private void OnDisplayNameChanged(string update)
        {
            displayName = update;

            if (displayNameChanged != null)
                displayNameChanged();
        }

        public string SerialNumber
        {
            get { return serialNumber; }
        }

        public event DataUpdateHandler SerialNumberChanged
        {
            add { serialNumberChanged += value; }
            remove { serialNumberChanged -= value; }
        }

        private void OnSerialNumberChanged(string update)
        {
            serialNumber = update;

            if (serialNumberChanged != null)
                serialNumberChanged();
        }

        public string FirmwareVersion
        {
            get { return firmwareVersion; }
        }

        public event DataUpdateHandler FirmwareVersionChanged
        {
            add { firmwareVersionChanged += value; }
            remove { firmwareVersionChanged -= value; }
        }

        private void OnFirmwareVersionChanged(string update)
        {
            firmwareVersion = update;

            if (firmwareVersionChanged != null)
                firmwareVersionChanged();
        }

        public string BootloaderVersion
        {
            get { return bootLoaderVersion; }
        }

        public event DataUpdateHandler BootloaderVersionChanged
        {
            add { bootloaderVersionChanged += value; }
            remove { bootloaderVersionChanged -= value; }
        }

        private void OnBootLoaderVersionChanged(string update)
        {
            bootLoaderVersion = update;

            if (bootloaderVersionChanged != null)
                bootloaderVersionChanged();
        }

        /// <summary>
        /// Never copied from the module and no handler posts to OnDecoderVersionChanged, so this
        /// stays null and its event never fires.
        /// </summary>
        public string DecoderVersion
        {
            get { return decoderVersion; }
        }

        public event DataUpdateHandler DecoderVersionChanged
        {
            add { decoderVersionChanged += value; }
            remove { decoderVersionChanged -= value; }
        }

        private void OnDecoderVersionChanged(string update)
        {
            decoderVersion = update;

            if (decoderVersionChanged != null)
                decoderVersionChanged();
        }

        public string Model
        {
            get { return model; }
        }

        public event DataUpdateHandler ModelChanged
        {
            add { modelChanged += value; }
            remove { modelChanged -= value; }
        }

        /// <summary>
        /// The field is updated before handlers run, so they read the new value through Model.
        /// </summary>
        private void OnModelChanged(string update)
        {
            model = update;

            if (modelChanged != null)
                modelChanged();
        }

        public System.Collections.Generic.List<string> ValidModels
        {
            get { return validModels; }
        }

        public event DataUpdateHandler ValidModelsChanged
        {
            add { validModelsChanged += value; }
            remove { validModelsChanged -= value; }
        }

        private void OnValidModelsChanged(System.Collections.Generic.List<string> update)
        {
            // A null list coming from the module is cached as null, and ValidModels then returns
            // null.
            validModels = update;
            if (validModelsChanged != null)
                validModelsChanged();
        }

        /// <summary>
        /// Both fields are assigned once in the constructor and never reassigned.
        /// </summary>
        private IOemSixModuleInformation module;
        private Timer localThread;

        private string displayName;
        private string serialNumber;
        private string firmwareVersion;
        private string bootLoaderVersion;
        private string decoderVersion;
        private string model;

        /// <summary>
        /// These back the public events. Each delegate is null until a handler is added, which is
        /// why the On methods check for null before invoking.
        /// </summary>
        private DataUpdateHandler displayNameChanged;
        private DataUpdateHandler serialNumberChanged;
        private DataUpdateHandler firmwareVersionChanged;
        private DataUpdateHandler bootloaderVersionChanged;
        private DataUpdateHandler decoderVersionChanged;
        private DataUpdateHandler modelChanged;
        private System.Collections.Generic.List<string> validModels;
        private DataUpdateHandler validModelsChanged;
    }
}
