using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.NBFLogger
{
    /// <summary>
    /// The data logger: reads each configured input from its TCP port and writes what arrives to
    /// the NBF log files in the settings' log folder, one stream per input.
    /// </summary>
    public class LoggerApp
    {
        private readonly List<CheckedClientSocketDevice> inputs = new List<CheckedClientSocketDevice>();
        private readonly NBFWriter writer;
        private readonly Settings settings;
        private readonly Timer timer;
        private readonly bool ownCycle;

        /// <param name="config">Inputs to log; none when null</param>
        /// <param name="_settings">Logger settings</param>
        /// <param name="_ownCycle">True to cycle the inputs on the timer here; false when the caller calls OnTick</param>
        /// <param name="_timer">Timer the writer and the inputs run on</param>
        /// <param name="autoStart">True to start logging at once</param>
        public LoggerApp(Config config, Settings _settings, bool _ownCycle, Timer _timer, bool autoStart)
        {
            settings = _settings;
            timer = _timer;
            ownCycle = _ownCycle;

            writer = new NBFWriter(new DiskSpace((long)settings.ReserveDiskMB * 1024 * 1024), TimeSpan.FromSeconds(1), timer);
            writer.SetSizedBasedLogging(settings.FileSizeLimit);

            if (config != null)
            {
                foreach (InputConfig inputConfig in config)
                {
                    CheckedClientSocketDevice input = new CheckedClientSocketDevice(settings.HostName, inputConfig.Port);
                    input.OnBytes += writer.AddStream();
                    inputs.Add(input);
                }
            }

            if (ownCycle)
            {
                timer.AddCycle(new EventHandler(Cycle));
            }
            if (autoStart)
            {
                StartLogging();
            }
        }

        /// <summary>
        /// Opens a log file in the log folder; false when the folder cannot be written.
        /// </summary>
        public bool StartLogging()
        {
            if (!writer.IsLogging)
            {
                writer.Path = settings.LogPath;
            }
            return writer.TryStartLogging();
        }

        /// <summary>
        /// Reads the inputs; their data goes to the log.
        /// </summary>
        public void OnTick()
        {
            foreach (CheckedClientSocketDevice input in inputs)
            {
                input.Cycle();
            }
        }

        private void Cycle(object sender, EventArgs args)
        {
            OnTick();
        }
    }
}
