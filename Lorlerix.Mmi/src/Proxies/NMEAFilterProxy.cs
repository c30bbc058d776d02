/*
 * Gives the application one shared NMEA filter. Raw sentences go to ParseMsg, callers read its
 * subscriber list, and the default subscriptions can be restored and saved. The helper class
 * splits text into lines and compares two sequences regardless of order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace Lorlerix.Mmi.Proxies
{
    public sealed class NMEAFilterProxy
    {
        static readonly NMEAFilterProxy instance = new NMEAFilterProxy();
        private NMEAFilter nmeaFilter;

        private NMEAFilterProxy(){
            this.nmeaFilter = new NMEAFilter();

        }
        public static NMEAFilterProxy Instance{
            get{
                return instance;
            }
        }

        public void Init(){
        }
        public List<ISubscriber> GetSubscribers(){
            return nmeaFilter.Subscribers;
        }

        public ISubscriber GetSubscriber(int id){
            // The id is used as a list position, not matched against any subscriber field.
            return nmeaFilter.Subscribers[id];
        }
        /// <summary>
        /// Gives subscriber "nmeaA" only GGA and "nmeaB" only ZDA, saves the filter settings, then
        /// clears stored messages. Both names must exist, because List.Find returns null when
        /// nothing matches.
        /// </summary>
        public void setDefualtSubscriptions()
        {
            ISubscriber subscriberNMEAA =  nmeaFilter.Subscribers.Find(
                delegate(ISubscriber s) { return s.name == "nmeaA"; });
            List<NMEAType> NmeaTypeA = new List<NMEAType>();
            NmeaTypeA.Add(NMEAType.GGA);

            subscriberNMEAA.types = NmeaTypeA;

            ISubscriber subscriberNMEAB = nmeaFilter.Subscribers.Find(
              delegate (ISubscriber s) { return s.name == "nmeaB"; });
            List<NMEAType> NmeaTypeB = new List<NMEAType>();
            NmeaTypeB.Add(NMEAType.ZDA);
            subscriberNMEAB.types = NmeaTypeB;
            nmeaFilter.SaveSettings();

            nmeaFilter.NmeaMsgs.Clear();
        }
        public void clearNMEAMessages(){
            nmeaFilter.NmeaMsgs.Clear();
        }

        public void ProcessMessage(string msg){
            nmeaFilter.ParseMsg(msg);
        }

        public void UpdateNMEA(List<NMEAType> msgs, ISubscriber sub){
        }
    }

    internal static class NMEAFilterUtility
    {
        /// <summary>
        /// Nothing is read until the result is enumerated. A null input yields no lines. ReadLine
        /// splits on \r, \n or \r\n and drops the terminators, so "a\r\nb\n" gives "a" and "b".
        /// </summary>
        public static IEnumerable<string> SplitToLines(string input)
        {
            if (input == null)
            {
                yield break;
            }

            using (StringReader reader = new StringReader(input))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    yield return line;
                }
            }
        }

        /// <summary>
        /// Counts go up for each item in list1 and down for each item in list2. An item absent from
        /// list1 returns false at once, and the result is true only if every count ends at zero.
        /// For example, [GGA, GGA, ZDA] against [ZDA, GGA, GGA] gives true, while [GGA] against
        /// [GGA, GGA] leaves GGA at -1 and gives false.
        /// </summary>
        public static bool NMEATypesAreEqual<T>(IEnumerable<T> list1, IEnumerable<T> list2)
        {
            Dictionary<T, int> counts = new Dictionary<T, int>();
            foreach (T item in list1)
            {
                if (counts.ContainsKey(item))
                {
                    counts[item]++;
                }
                else
                {
                    counts.Add(item, 1);
                }
            }
            foreach (T item in list2)
            {
                if (counts.ContainsKey(item))
                {
                    counts[item]--;
                }
                else
                {
                    return false;
                }
            }
            return counts.Values.All(c => c == 0);
        }
    }
}
