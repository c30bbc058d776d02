namespace Lorlerix.API.Device
{
    /// <summary>
    /// The information about a module. It is an implementation of IModuleInformation.
    /// </summary>
    public class ModuleInformation : IModuleInformation
    {
        #region --Fields--
        private string displayName;
        private string serialNumber;
        private string firmwareVersion;
        private string bootloaderVersion;
        private string decoderVersion;

        /// <summary>
        /// Handlers are kept in explicit fields so that each raise reads a local copy first.
        /// </summary>
        private DataUpdateHandler displayNameChanged = null;
        private DataUpdateHandler serialNumberChanged = null;
        private DataUpdateHandler firmwareVersionChanged = null;
        private DataUpdateHandler bootloaderVersionChanged = null;
        private DataUpdateHandler decoderVersionChanged = null;
        #endregion

        #region --Constructor--

        /// <summary>
        /// Constructs a new empty module information
        /// </summary>
        public ModuleInformation()
        {
            //Initialize with empty string so string.compare will not crash
            this.displayName = string.Empty;
            this.serialNumber = string.Empty;
            this.firmwareVersion = string.Empty;
            this.bootloaderVersion = string.Empty;
            this.decoderVersion = string.Empty;
        }

        #endregion

        #region --IModuleInformation Members--
        /// <summary>
        /// <para>Gets or sets the slot where the module is located. Will return 0 if connected to OEMVI LR.</para>
        /// </summary>
        public int Slot
        { 
            // Defaults to zero until a value is set.
            set; get;
        }

        /// <summary>
        /// <para>Gets or sets a display name entered by the user.</para>
        /// </summary>
        /// <remarks>
        /// This name is stored in an unit configuration memory page
        /// </remarks>
        /// <example>Receiver #1 or Primary IARU Transmit-Only Receiver
        /// </example>
        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                OnDisplayName(value);
 
            }
        }

        /// <summary>
        /// <para>Occurs when the DisplayName is changed.</para>
        /// </summary>
        public event DataUpdateHandler DisplayNameChanged
        {
            add
            {
                this.displayNameChanged += value;
            }
            remove
            {
                this.displayNameChanged -= value;
            }
        }


        protected virtual void OnDisplayName(string value)
        {
            // string.Compare also accepts null, and a null value compared with an empty current
            // value counts as different.
            if (string.Compare(value, this.displayName) == 0)
            {
                return;
            }

            // The field is stored before handlers run, so they read the new value.
            this.displayName = value;

            // The delegate is copied to a local first, so an unsubscribe during the raise cannot
            // make the null check and the call see different values.
            DataUpdateHandler handler = this.displayNameChanged;
            if (handler != null)
            {
                handler();
            }
        }


        /// <summary>
        /// <para>Gets or sets the serial number of the device.</para>
        /// </summary>
        /// <example>3AR2004001</example>
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                OnSerialNumber(value);
            }
        }

        /// <summary>
        /// <para>Occurs when the SerialNumber is changed.</para>
        /// </summary>
        public event DataUpdateHandler SerialNumberChanged
        {
            add
            {
                this.serialNumberChanged += value;
            }
            remove
            {
                this.serialNumberChanged -= value;
            }
        }


        protected virtual void OnSerialNumber(string value)
        {
            // Only a real change raises SerialNumberChanged; setting the same text again is
            // ignored.
            if (string.Compare(value, this.serialNumber) == 0)
            {
                return;
            }
            this.serialNumber = value;

            DataUpdateHandler handler = this.serialNumberChanged;
            if (handler != null)
            {
                handler();
            }
        }


        /// <summary>
        /// <para>Gets or sets the current firmware version the device is running.</para>
        /// </summary>
        /// <example>1.1 RELEASE PRODUCTION</example>
        public string FirmwareVersion
        {
            get
            {
                return firmwareVersion;
            }
            set
            {
                OnFirmwareVersion(value);
            }
        }

        /// <summary>
        /// <para>Occurs when the FirmwareVersion is changed.</para>
        /// </summary>
        public event DataUpdateHandler FirmwareVersionChanged
        {
            add
            {
                this.firmwareVersionChanged += value;
            }
            remove
            {
                this.firmwareVersionChanged -= value;
            }
        }

        protected virtual void OnFirmwareVersion(string value)
        {
            // Comparison is ordinal by culture rules of string.Compare and is case sensitive.
            if (string.Compare(value, this.firmwareVersion) == 0)
            {
                return;
            }
            this.firmwareVersion = value;

            
            DataUpdateHandler handler = this.firmwareVersionChanged;
            if (handler != null)
            {
                handler();
            }
        }


        /// <summary>
        /// <para>Gets or sets the current bootloader version the device is running.</para>
        /// </summary>
        /// <example>1.1 RELEASE PRODUCTION</example>
        public string BootloaderVersion
        {
            get
            {
                return bootloaderVersion;
            }
            set
            {
                OnBootloaderVersion(value);
            }
        }


        /// <summary>
        /// <para>Occurs when the BootloaderVersion is changed.</para>
        /// </summary>
        public event DataUpdateHandler BootloaderVersionChanged
        {
            add
            {
                this.bootloaderVersionChanged += value;
            }
            remove
            {
                this.bootloaderVersionChanged -= value;
            }
        }



        protected virtual void OnBootloaderVersion(string value)
        {
            // The same unchanged-value rule applies to the bootloader version.
            if (string.Compare(value, this.bootloaderVersion) == 0)
            {
                return;
            }
            this.bootloaderVersion = value;

            DataUpdateHandler handler = this.bootloaderVersionChanged;
            if (handler != null)
            {
                handler();
            }
        }


        /// <summary>
        /// <para>Gets or sets the current decoder firmware version that the device is running. </para>
        /// </summary>
        /// <example>Vx.x Build x.xx</example>
        public string DecoderVersion
        {
            get
            {
                return decoderVersion;
            }
            set
            {
                OnDecoderVersion(value);
            }
        }

        /// <summary>
        /// <para>Occurs when the DecoderVersion is changed.</para>
        /// </summary>
        public event DataUpdateHandler DecoderVersionChanged
        {
            add
            {
                this.decoderVersionChanged += value;
            }
            remove
            {
                this.decoderVersionChanged -= value;
            }
        }


        protected virtual void OnDecoderVersion(string value)
        {
            // This uses the != operator instead of string.Compare, but with the same result: an
            // event only when the text differs.
            if (value != this.decoderVersion)
            {
                this.decoderVersion = value;

                DataUpdateHandler handler = this.decoderVersionChanged;
                if (handler != null)
                {
                    handler();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// The information about a module. It is an implementation of IModuleInformation
    /// and IOemSixModuleInformation;
    /// </summary>
    public class OemSixModuleInformation : IOemSixModuleInformation
    {
        #region --Fields--
        private string displayName;
        private string serialNumber;
        private string firmwareVersion;
        private string bootloaderVersion;
        private string decoderVersion;
        private string model;

        private DataUpdateHandler displayNameChanged = null;
        private DataUpdateHandler serialNumberChanged = null;
        private DataUpdateHandler firmwareVersionChanged = null;
        private DataUpdateHandler bootloaderVersionChanged = null;
        private DataUpdateHandler decoderVersionChanged = null;
        private System.Collections.Generic.List<string> validModels = new System.Collections.Generic.List<string>();
        private DataUpdateHandler validModelsChanged = null;
        private DataUpdateHandler modelChanged = null;
        #endregion

        #region --Constructor--
        /// <summary>
        /// Constructs a new empty module information
        /// </summary>
        public OemSixModuleInformation()
        {
            //Initialize with empty string so string.compare will not crash
            this.displayName = string.Empty;
            this.serialNumber = string.Empty;
            this.firmwareVersion = string.Empty;
            this.bootloaderVersion = string.Empty;
            this.decoderVersion = string.Empty;
            this.model = string.Empty;
        }

        #endregion

        #region --IModuleInformation Members--
        /// <summary>
        /// <para>Gets or sets the slot where the module is located. Will return 0 if connected to OEMVI LR.</para>
        /// </summary>
        public int Slot
        { 
            set; get;
        }

        /// <summary>
        /// <para>Gets or sets a display name entered by the user.</para>
        /// </summary>
        /// <remarks>
        /// This name is stored in an unit configuration memory page
        /// </remarks>
        /// <example>Receiver #1 or Primary IARU Transmit-Only Receiver
        /// </example>
        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                OnDisplayName(value);
 
            }
        }

        /// <summary>
        /// <para>Occurs when the DisplayName is changed.</para>
        /// </summary>
        public event DataUpdateHandler DisplayNameChanged
        {
            add
            {
                this.displayNameChanged += value;
            }
            remove
            {
                this.displayNameChanged -= value;
            }
        }


        protected virtual void OnDisplayName(string value)
        {
            // Setting an equal name raises nothing.
            if (string.Compare(value, this.displayName) == 0)
            {
                return;
            }

            this.displayName = value;

            // Handlers are called after the new value is stored.
            DataUpdateHandler handler = this.displayNameChanged;
            if (handler != null)
            {
                handler();
            }
        }


        /// <summary>
        /// <para>Gets or sets the serial number of the device.</para>
        /// </summary>
        /// <example>3AR2004001</example>
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                OnSerialNumber(value);
            }
        }

        /// <summary>
        /// <para>Occurs when the SerialNumber is changed.</para>
        /// </summary>
        public event DataUpdateHandler SerialNumberChanged
        {
            add
            {
                this.serialNumberChanged += value;
            }
            remove
            {
                this.serialNumberChanged -= value;
            }
        }


        protected virtual void OnSerialNumber(string value)
        {
            // Serial number events are raised only when the text changes.
            if (string.Compare(value, this.serialNumber) == 0)
            {
                return;
            }
            this.serialNumber = value;

            DataUpdateHandler handler = this.serialNumberChanged;
            if (handler != null)
            {
                handler();
            }
        }


        /// <summary>
        /// <para>Gets or sets the current firmware version the device is running.</para>
        /// </summary>
        /// <example>1.1 RELEASE PRODUCTION</example>
        public string FirmwareVersion
        {
            get
            {
                return firmwareVersion;
            }
            set
            {
                OnFirmwareVersion(value);
            }
        }

        /// <summary>
        /// <para>Occurs when the FirmwareVersion is changed.</para>
        /// </summary>
        public event DataUpdateHandler FirmwareVersionChanged
        {
            add
            {
                this.firmwareVersionChanged += value;
            }
            remove
            {
                this.firmwareVersionChanged -= value;
            }
        }

        protected virtual void OnFirmwareVersion(string value)
        {
            // An unchanged firmware version does not raise an event.
            if (string.Compare(value, this.firmwareVersion) == 0)
            {
                return;
            }
            this.firmwareVersion = value;

            
            DataUpdateHandler handler = this.firmwareVersionChanged;
            if (handler != null)
            {
                handler();
            }
        }


        /// <summary>
        /// <para>Gets or sets the current bootloader version the device is running.</para>
        /// </summary>
        /// <example>1.1 RELEASE PRODUCTION</example>
        public string BootloaderVersion
        {
            get
            {
                return bootloaderVersion;
            }
            set
            {
                OnBootloaderVersion(value);
            }
        }


        /// <summary>
        /// <para>Occurs when the BootloaderVersion is changed.</para>
        /// </summary>
        public event DataUpdateHandler BootloaderVersionChanged
        {
            add
            {
                this.bootloaderVersionChanged += value;
            }
            remove
            {
                this.bootloaderVersionChanged -= value;
            }
        }



        protected virtual void OnBootloaderVersion(string value)
        {
            // An unchanged bootloader version does not raise an event.
            if (string.Compare(value, this.bootloaderVersion) == 0)
            {
                return;
            }
            this.bootloaderVersion = value;

            DataUpdateHandler handler = this.bootloaderVersionChanged;
            if (handler != null)
            {
                handler();
            }
        }


        /// <summary>
        /// <para>Gets or sets the current decoder firmware version that the device is running. </para>
        /// </summary>
        /// <example>Vx.x Build x.xx</example>
        public string DecoderVersion
        {
            get
            {
                return decoderVersion;
            }
            set
            {
                OnDecoderVersion(value);
            }
        }

        /// <summary>
        /// <para>Occurs when the DecoderVersion is changed.</para>
        /// </summary>
        public event DataUpdateHandler DecoderVersionChanged
        {
            add
            {
                this.decoderVersionChanged += value;
            }
            remove
            {
                this.decoderVersionChanged -= value;
            }
        }


        protected virtual void OnDecoderVersion(string value)
        {
            // The decoder version is compared by value with !=.
            if (value != this.decoderVersion)
            {
                this.decoderVersion = value;

                DataUpdateHandler handler = this.decoderVersionChanged;
                if (handler != null)
                {
                    handler();
                }
            }
        }
        #endregion

        #region --IOemSixModuleInformation Members--

        /// <summary>
        /// <para>Gets or sets the model of the attached device (Text representation).</para>
        /// </summary>
        /// <example>R4</example>
        public string Model
        {
            get
            {
                return model;
            }
            set
            {
                OnModel(value);
            }
        }

        /// <summary>
        /// <para>Occurs when the Model is changed.</para>
        /// </summary>
        public event DataUpdateHandler ModelChanged
        {
            add
            {
                this.modelChanged += value;
            }
            remove
            {
                this.modelChanged -= value;
            }
        }


        protected virtual void OnModel(string value)
        {
            // Model follows the same rule: it is stored and the event is raised only when the text
            // differs.
            if (value != this.model)
            {
                this.model = value;

                DataUpdateHandler handler = this.modelChanged;
                if (handler != null)
                {
                    handler();
                }
            }
        }

        /// <summary>
        /// <para>Gets or sets the models the receiver may be switched to.</para>
        /// </summary>
        public System.Collections.Generic.List<string> ValidModels
        {
            get
            {
                return validModels;
            }
            set
            {
                OnValidModels(value);
            }
        }

        /// <summary>
        /// <para>Occurs when the ValidModels list is changed.</para>
        /// </summary>
        public event DataUpdateHandler ValidModelsChanged
        {
            add
            {
                this.validModelsChanged += value;
            }
            remove
            {
                this.validModelsChanged -= value;
            }
        }


        protected virtual void OnValidModels(System.Collections.Generic.List<string> value)
        {
            // Stored and raised only when the list holds other names.
            if (value == this.validModels || (value != null && this.validModels != null
                && System.Linq.Enumerable.SequenceEqual(value, this.validModels)))
            {
                return;
            }

            this.validModels = value;

            DataUpdateHandler handler = this.validModelsChanged;
            if (handler != null)
            {
                handler();
            }
        }
        #endregion
    }


}
