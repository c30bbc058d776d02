using System;
using Microsoft.Win32;
using System.Xml;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Lorlerix.LD5.Common
{
    public enum HardwareConfiguration
    {
        Basic,
        Enhanced,
        MFBeacon,
        Enhanced_Mod1,
        MFBeacon_Mod1,
        MFBeacon_Mod2,
        Beacon,
        MF,
        MFE,
        LD3,
        LD3REF,
        LD520D,
        LD524E,
        LD524HR,
        Lband,
        Lbr1Only,
        Receiver,
        SingleSeptentrio,
        StandardGNSSBasic,
        StandardGNSSStatus,
        StandardIALABasic,
        StandardIALAStatus,
        StandardLBandStatus
    }

    //enum that represents gnss cards
    public enum eGnssCard
    {
        none,
        asterx,
        oem6
    }

    public class HardwareVariant
    {
        /// <summary>
        /// Basic until Load runs.
        /// </summary>
        static HardwareConfiguration configuration = HardwareConfiguration.Basic;
   //default card
       public static eGnssCard gnssCard = eGnssCard.oem6;
        
        public const string LORLERIX_REGISTRY_KEY = @"Software\Lorlerix";

        static string registryEntry = "";
        static bool gnssPresent = false;
        static bool mfPresent = false;
        static TcpClient client = null;
        static IPAddress ip= null;
        static bool connected;
        //variables to represent status of card connections
         static bool oem6Cnctd = false;
         static bool asteRxCnctd = false;
         static XmlTextReader cardCfg = null;

        public static void Load()
        {
            registryEntry = string.Empty;
            // The key is opened read-only, since it is only read.
            RegistryKey lorlerixKey = Registry.LocalMachine.OpenSubKey(LORLERIX_REGISTRY_KEY,
                    false);

            if (lorlerixKey != null)
            {
                // GetValue returns the default when the value is absent; the string cast throws if
                // the value is not a string.
                registryEntry = (string)lorlerixKey.GetValue("hardware_configuration", string.Empty);
                lorlerixKey.Close();
            }

            // Matching is case- and whitespace-insensitive; for example " MFBeacon " becomes
            // "mfbeacon".
            registryEntry = registryEntry.Trim().ToLower();

            switch (registryEntry)
            {
                case "basic":
                    configuration = HardwareConfiguration.Basic;
                    mfPresent = false;
                    gnssPresent = false;
                    break;
                case "enhanced":
                    // Only gnssPresent is set here, so mfPresent keeps its value from any earlier
                    // Load.
                    configuration = HardwareConfiguration.Enhanced;
                    gnssPresent = true;
                    break;
                case "enhanced_mod1":
                    configuration = HardwareConfiguration.Enhanced_Mod1;
                    gnssPresent = true;
                    break;
                case "mfbeacon":
                    configuration = HardwareConfiguration.MFBeacon;
                    mfPresent = true;
                    //hardware variant can be gnss+mf and gnss or mf only..take care of the mf only one.
                    if (gnssCard == eGnssCard.oem6 || gnssCard == eGnssCard.asterx) {
                        gnssPresent = true;
                    } else {
                        gnssPresent = false;
                    }
                    break;
                case "mfbeacon_mod1":
                    configuration = HardwareConfiguration.MFBeacon_Mod1;
                    mfPresent = true;
                    gnssPresent = true;
                    break;
                case "mfbeacon_mod2":
                    configuration = HardwareConfiguration.MFBeacon_Mod2;
                    mfPresent = true;
                    gnssPresent = true;
                    break;
                // The menu program's variants are stored under their own names: the Standard GNSS
                // ones have a GNSS card, the Standard IALA ones a GNSS card and a beacon receiver.
                // Missing key, missing value or an unknown name all fall back to Basic, with
                // neither GNSS nor beacon hardware.
                default:
                    if (!Enum.TryParse(registryEntry, true, out configuration)) configuration = HardwareConfiguration.Basic;
                    string name = configuration.ToString();
                    mfPresent = name.StartsWith("StandardIALA");
                    gnssPresent = name.StartsWith("StandardGNSS") || mfPresent;
                    break;
            }

        }

      //function that performs a gnss connection detection
        public static void gnssCardDetect() {
            //if it cant connect to oem6, attempt an asterx connection
            if (!tryConnectWelteRex()) {
                tryConnectSeptentrio();
            }
            
        }
        static bool tryConnectWelteRex() {
                cardCfg= new XmlTextReader(@"c:\Lorlerix\Application\Lorlerix\config\OEM6\Lorlerix.Compact.Oem6.exe.cfg");
                // Every HostName element overwrites ip, so the last one in the file wins. If none
                // is found, ip keeps whatever the previous probe or an earlier call left, and can
                // still be null.
                while (cardCfg.Read())
                {
                    if (cardCfg.NodeType == XmlNodeType.Element) 
                    { 
                        if (cardCfg.Name == "HostName")
                        {
                            var hostName = cardCfg.ReadInnerXml();
                            //check if it is a localhost address
                            if (hostName == "localhost")
                            {
                                // "localhost" is mapped by hand because IPAddress.Parse accepts
                                // only numeric addresses and throws on host names.
                                ip = IPAddress.Parse("127.0.0.1");
                            }
                            else { ip = IPAddress.Parse(hostName); }
                        }
                    }
                }
                cardCfg.Close();
                Byte[] data = new Byte[256];
            // The socket is created outside the try, and it is only shut down and closed on the
            // success path.
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // Both cards are queried on port 9013 of the configured host; only the command
                // sent and the reply pattern differ.
                IPEndPoint endPoint = new IPEndPoint(ip, 9013);
            // initiate the attempt to connect the Welterex card, then subscribe ti a command and 
            //get a response. If we get a hit, then the card is present
                try
                {
                    s.Connect(endPoint);
                    // Translate the passed message into ASCII and store it as a Byte array.
                    Byte[] msg = System.Text.Encoding.ASCII.GetBytes("LOG VERSIONB\r\n");
                    // Send command
                    s.Send(msg);
                    //receive response
                    s.Receive(data);
                    // Translate reply into ASCII.
                    string responseData = System.Text.Encoding.ASCII.GetString(data, 0, data.Length);
                    //If the reply contains what the command has been set to, oem6 card is detected
                    
                    if (responseData.Contains("LOG VERSIONB"))
                    {
                        oem6Cnctd = true;
                        gnssCard = eGnssCard.oem6;
                    }
                    else { oem6Cnctd = false; }

                    s.Shutdown(SocketShutdown.Both);
                    s.Close();
                    // True means the exchange completed and the card matched.
                    return oem6Cnctd;

                }
                catch (Exception)
                {
                    oem6Cnctd = false;
                    return false;
                }


            }
        static void tryConnectSeptentrio() {
            
                cardCfg= new XmlTextReader(@"c:\Lorlerix\Application\Lorlerix\config\AsteRx\Lorlerix.Compact.AsteRx.exe.cfg");
                while (cardCfg.Read())
                {
                        // Unlike the WelteRex reader, this checks Name without filtering on element
                        // nodes, so a HostName end tag also matches. ReadInnerXml on it returns an
                        // empty string.
                        if (cardCfg.Name == "HostName")
                        {
                            
                            var hostName = cardCfg.ReadInnerXml();
                            //check if it is a localhost address
                            if (hostName == "localhost")
                            {
                                ip = IPAddress.Parse("127.0.0.1");
                            }
                            else { ip = IPAddress.Parse(hostName); }
                        }
                }
                cardCfg.Close();
                Byte[] data = new Byte[256];
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                IPEndPoint endPoint = new IPEndPoint(ip, 9013);
                // initiate the attempt to connect the Septentrio card, then send a command and 
                //get a response. If we get a hit, then the card is present
                try
                {
                s.Connect(endPoint);

                    // Translate the passed message into ASCII and store it as a Byte array.
                    Byte[] msg = System.Text.Encoding.ASCII.GetBytes("lif, Identification\r\n");
                    // Send command
                    s.Send(msg);
                    //receive response
                    s.Receive(data);
                    // Translate reply into ASCII.
                    string responseData = System.Text.Encoding.ASCII.GetString(data, 0, data.Length);
                    //If the reply contains an xml identification, asterx card is detected
                    
                    if (responseData.Contains("<?xml version=\"1.0\""))
                    {
                        asteRxCnctd = true;
                        gnssCard = eGnssCard.asterx;
                    }
                    else
                    {
                        asteRxCnctd = false;
                        gnssCard = eGnssCard.none;
                    }

                s.Shutdown(SocketShutdown.Both);
                s.Close();
                }
                catch (Exception)
                {
                    asteRxCnctd = false;
                    gnssCard = eGnssCard.none;
                }
        }

        public static HardwareConfiguration Configuration
        {
            get { return configuration; }
        }
        //property variable to be used to represent what gnss contact is
        public static eGnssCard SelectedGnssCard
        {
            get { return gnssCard;  }
        }

        public static string RegistryEntry
        {
            get { return registryEntry; }
        }

        public static bool GnssPresent
        {
            get { return gnssPresent; }
        }

        public static bool MFPresent
        {
            get { return mfPresent; }
        }
    }
}
