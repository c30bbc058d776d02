using System.Collections.Generic;

using Lorlerix.LD5.Common;
using brinetro.Modules.StateMachine;


namespace brinetro.Modules.ApplicationList
{
   /// <summary>
   /// The ProxyInfo class encapsulates the dictionary containing the information about 
   /// the proxies to launch.
   /// </summary>
   class ProxyInfo
   {
      private IWatchDog watchdog;
      private static Dictionary<string, ProxyInfo> proxyInfoList;
 
      private ProxyInfo(IWatchDog watchdog, bool enabled)
      {
         this.watchdog = watchdog;
      }


      /// <summary>
      /// Runs once before the type is first used, so every caller of the shared list sees the GNSS
      /// entry already in it.
      /// </summary>
      static ProxyInfo()
      {
         proxyInfoList = new Dictionary<string, ProxyInfo>();

         // Always add GNSS proxy
         proxyInfoList.Add("GNSSProxyDevice", new ProxyInfo(null, false));
      }
   }
}
