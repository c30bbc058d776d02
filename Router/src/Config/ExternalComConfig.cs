using System;
using System.Collections.Generic;

namespace Router.Config
{
    /// <summary>
    /// Routing of the external com ports on the unit's connectors
    /// </summary>
    public class ExternalComConfig
    {
        #region Members

        private List<ExtComPortParam> externalComs;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ExternalComConfig()
        {
            externalComs = new List<ExtComPortParam>();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Removes all external ports
        /// </summary>
        public void SetToDefault()
        {
            externalComs.Clear();
        }

        /// <summary>
        /// Replaces the ports with copies of another configuration's
        /// </summary>
        /// <param name="toCopy">Configuration to copy from</param>
        public void Copy(ExternalComConfig toCopy)
        {
            externalComs.Clear();
            foreach (ExtComPortParam param in toCopy.externalComs)
            {
                externalComs.Add(new ExtComPortParam(param));
            }
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// External com ports
        /// </summary>
        public List<ExtComPortParam> ExternalComs
        {
            get { return externalComs; }
            set { externalComs = value; }
        }

        #endregion Properties
    }
}
