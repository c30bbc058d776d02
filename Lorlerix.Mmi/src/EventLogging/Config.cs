/*
 * Holds event-logging settings (a storage path, two integer lengths, a host, a port and a UI flag)
 * and raises a Changed event whenever any of them is set. Each property setter stores its value
 * and then calls OnChanged, which invokes the subscribers with this instance as sender. Copy takes
 * every value from another instance and raises Changed once, but returns early when IsTheSameAs
 * finds the data already equal, so copying identical settings notifies nobody.
 */
using System;

namespace Lorlerix.Mmi.EventLogging
{
    public class Config
    {
        #region Constructor(s)
        public Config()
        {
            // Default configuration...
            loggingPath = "\\Data\\Logs\\Events";
            fileLength  = 30;
            dataLength  = 1440;
            host        = "localhost";
            port        = 9101;
            hasUI       = true;
        }

        /// <summary>
        /// The new instance has no subscribers yet, so the Changed raised inside Copy reaches no
        /// one; config must not be null.
        /// </summary>
        public Config(Config config)
        {
            Copy(config);
        }
        #endregion

        #region Private Elements

        /// <summary>
        /// Backing delegate for the Changed event; it stays null until the first handler is added.
        /// </summary>
        private EventHandler changed;

        private string loggingPath;
        private int fileLength;
        private int dataLength;
        private string host;
        private int port;
        private Boolean hasUI;

        #endregion

        #region Public Properties

        public string LoggingPath
        {
            get { return loggingPath; }
            set
            {
                loggingPath = value;
                OnChanged();
            }
        }

        public int FileLength
        {
            get { return fileLength; }
            set
            {
                fileLength = value;
                OnChanged();
            }
        }

        public int DataLength
        {
            get { return dataLength; }
            set
            {
                dataLength = value;
                OnChanged();
            }
        }

        public string Host
        {
            get { return host; }
            set
            {
                host = value;
                OnChanged();
            }
        }

        public int Port
        {
            get { return port; }
            set
            {
                port = value;
                OnChanged();
            }
        }

        public Boolean HasUI
        {
            get { return hasUI; }
            set
            {
                hasUI = value;
                OnChanged();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Strings are compared by value through the == operator, so two distinct instances with
        /// equal text count as the same; a null config throws instead of returning false.
        /// </summary>
        public Boolean IsTheSameAs(Config config)
        {
            // same data ?
            if (Object.ReferenceEquals(this, config)) return true;

            if (this.LoggingPath != config.LoggingPath) return false;
            if (this.FileLength != config.FileLength)  return false;
            if (this.DataLength != config.DataLength)  return false;
            if (this.Host != config.Host)             return false;
            if (this.Port != config.Port)              return false;
            if (this.HasUI != config.HasUI)              return false;

            // same data.
            return true;
        }

        public void Copy(Config config)
        {
            // same data ?
            if (IsTheSameAs(config)) return;

            // Fields are written directly rather than through the properties, so Changed fires
            // once for the whole copy instead of once per value.
            this.loggingPath = config.LoggingPath;
            this.fileLength  = config.FileLength;
            this.dataLength  = config.DataLength;
            this.host        = config.Host;
            this.port        = config.Port;
            this.hasUI = config.hasUI;

            // OnChanged ...
            OnChanged();
        }
        #endregion

        #region Public Events

        public event EventHandler Changed
        {
            add { changed += value; }
            remove { changed -= value; }
        }

        #endregion

        #region Event Methods

        public void OnChanged()
        {
            OnChanged(this, EventArgs.Empty);
        }

        public void OnChanged(object sender, EventArgs args)
        {
            // Copying the delegate into a local first means a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            EventHandler handler = changed;
            if (handler != null)
            {
                handler(sender, args);
            }
        }
        #endregion

        #region Public Overrides

        public override string ToString()
        {
            // Only the port appears in the text form; the other settings are left out.
            return String.Format("Port {0}", this.Port);
        }

        #endregion
    }
}
