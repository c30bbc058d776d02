/*
 * Builds and drives the data logger. InitDataLogger must run before Start: it loads the logger
 * settings, reads the input configuration from the XML file they point to, adapts that
 * configuration to the hardware variant and creates the LoggerApp. Start hooks a UI timer cycle
 * that calls OnTick and then begins logging. Stop removes that cycle, which ends the OnTick calls.
 */
namespace Lorlerix.Mmi.Logger
{
    using System;
    using IXMETRA;
    using IXMETRA.IO;
    using Lorlerix.API.Tools;
    using Lorlerix.LD5.Common;
    using Lorlerix.NBFLogger;

    public static class App
    {
        static Config m_config = new Config();
        static Lorlerix.NBFLogger.Settings m_settings = null;
        static LoggerApp m_LoggerApp;

        public static void InitDataLogger()
        {
            ILiveSettingsLocation settingsPath = (ILiveSettingsLocation)Configuration.SettingsLocation.Logger;
            App.m_settings = LiveSettings.Construct<Lorlerix.NBFLogger.Settings>(settingsPath);


            Config loadedConfig = (Config)IXMETRA.Utility.LoadFromXML(App.m_settings.ConfigPath, typeof(Config));

            App.m_config = new Config();
            switch (HardwareVariant.Configuration)
            {
                case HardwareConfiguration.StandardGNSSStatus:
                case HardwareConfiguration.StandardIALAStatus:
                    {
                        // Under the status variants, entries on the IALA data port are dropped.
                        // Each remaining binary-mode entry gets a fresh index built on the RTCM
                        // I/O base, with position 2 numbered upward from 101. For example, the
                        // entries binary, IALA-port, binary become two entries, numbered 101 and
                        // 102.
                        int nextIndex = 101;
                        foreach (InputConfig config in loadedConfig)
                        {
                            // remove the IALA port
                            if (config.Port != Configuration.Iala.Settings.App.Data1Port)
                            {
                                // update the indexing of binary configs 
                                if (config.Mode == InputMode.Binary)
                                {
                                    config.Index = new Index(ALFStream.RTCMIOBaseIndex); // reset the index
                                    config.Index.SetIndex(2, nextIndex++);
                                }

                                App.m_config.Add(config);
                            }
                        }
                    }
                    break;
                case HardwareConfiguration.StandardGNSSBasic:
                case HardwareConfiguration.StandardIALABasic:
                // The basic variants and the L-band status variant use the loaded configuration
                // unchanged. Any other variant throws, and no LoggerApp is created.
                case HardwareConfiguration.StandardLBandStatus:
                    {
                        App.m_config = loadedConfig;
                    }
                    break;

                default:
                    throw new InvalidOperationException("Configuring logger in basic H/W configuration");
            }

            App.m_LoggerApp = new LoggerApp(App.m_config, App.m_settings, false, Timer.UI, false);
        }

        public static void Start()
        {
            Timer.UI.AddCycle(new EventHandler(App.Cycle));
            App.m_LoggerApp.StartLogging();
        }

        public static void Stop()
        {
            Timer.UI.Remove(new EventHandler(App.Cycle));
        }

        private static void Cycle(object sender, EventArgs args)
        {
            App.m_LoggerApp.OnTick();
        }
    }
}
