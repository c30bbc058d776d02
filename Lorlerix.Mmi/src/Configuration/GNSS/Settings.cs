/*
 * Holds one Lorlerix.Device.VeltaVel.Settings object, built by LiveSettings.Construct for the
 * GNSSDeviceNova location when the class is initialised, and returns that same instance from App.
 */
using System.Xml.Serialization;

using Lorlerix.API.Tools;



namespace Lorlerix.Mmi.Configuration.GNSS
{
    public class Settings : LiveSettings
    {   
        static Lorlerix.Device.VeltaVel.Settings liveSettings = LiveSettings.Construct<Lorlerix.Device.VeltaVel.Settings>(SettingsLocation.GNSSDeviceNova);
        public static Lorlerix.Device.VeltaVel.Settings App
        {
            get
            {
                return liveSettings;
            }
        }
    }

}
