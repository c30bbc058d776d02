using System;

namespace Router.Config
{
    /// <summary>
    /// Routing of one built-in receiver card: two data channels and a config channel,
    /// each a com port with its TCP port
    /// </summary>
    public class BuiltInDeviceConfig
    {
        #region Members

        private StandardParam data1;
        private StandardParam data2;
        private StandardParam config;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public BuiltInDeviceConfig()
        {
            data1 = new StandardParam();
            data2 = new StandardParam();
            config = new StandardParam();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Sets every channel to defaults (no ports assigned)
        /// </summary>
        public void SetToDefault()
        {
            data1.SetToDefault();
            data2.SetToDefault();
            config.SetToDefault();
        }

        /// <summary>
        /// Copies the channels of another device into this one's
        /// </summary>
        /// <param name="toCopy">Device to copy from</param>
        public void Copy(BuiltInDeviceConfig toCopy)
        {
            data1.Copy(toCopy.data1);
            data2.Copy(toCopy.data2);
            config.Copy(toCopy.config);
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// First data channel
        /// </summary>
        public StandardParam Data1
        {
            get { return data1; }
            set { data1 = value; }
        }

        /// <summary>
        /// Second data channel; a Port of zero or less means it is absent
        /// </summary>
        public StandardParam Data2
        {
            get { return data2; }
            set { data2 = value; }
        }

        /// <summary>
        /// Configuration channel
        /// </summary>
        public StandardParam Config
        {
            get { return config; }
            set { config = value; }
        }

        #endregion Properties
    }
}
