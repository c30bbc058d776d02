/*
 * Holds the event logger's configuration file path and its history limit, which defaults to 100.
 * Each setter stores the new value and then calls PropertyUpdated. One shared instance is built by
 * the static constructor from the EventLogger settings location, and App returns it.
 */
using Lorlerix.API.Tools;

namespace Lorlerix.Mmi.EventLogging
{
	/// <summary>
	/// Summary description for Settings.
	/// </summary>
	public class Settings : LiveSettings
	{
		private string configPath = @"\Application\Lorlerix\config\EventLogger.cfg";
		private int historyLimit = 100;
		private static Settings liveSettings;

		public Settings()
		{
            this.configPath = @"\Application\Lorlerix\config\EventLogger.cfg";
            this.historyLimit = 100;
		}

		public string ConfigPath
		{
			set 
			{
				this.configPath = value; 
				PropertyUpdated();
			}
			get 
			{
				return this.configPath;
			}
		}	
		
		public int HistoryLimit
		{
			set 
			{
				this.historyLimit = value; 
				PropertyUpdated();
			}
			get 
			{
				return this.historyLimit;
			}
		}

        /// <summary>
        /// Returns the application settings.
        /// </summary>
        public static Settings App
        {
            get { return liveSettings; }
        }

        static Settings()
        {
            // This runs once, before the type is first used, so App returns this same instance
            // every time.
            liveSettings = LiveSettings.Construct<Settings>(Mmi.Configuration.SettingsLocation.EventLogger);
        }
	}
}
