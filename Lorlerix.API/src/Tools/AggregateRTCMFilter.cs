using System.Collections.Generic;
using IXMETRA.IO.RTCM;

namespace Lorlerix.API.Tools
{
    /// <summary>
    /// Logical AND of all filters; an empty chain accepts everything.
    /// </summary>
    public class AggregateRTCMFilter : IRTCMFilter
    {
        /// <summary>
        /// Add a new filter to the chain. This method is not thread-safe!
        /// </summary>
        /// <param name="handler">the new filter to add to the end of the chain</param>
        public void AddFilter(IRTCMFilter handler)
        {
            filters.Add(handler);
        }

        /// <summary>
        /// Removes the first matching reference only.
        /// </summary>
        public void RemoveFilter(IRTCMFilter handler)
        {
            filters.Remove(handler);
        }

        private List<IRTCMFilter> filters = new List<IRTCMFilter>();

        #region IRTCMFilter Members

        public bool AcceptMessage(Message message)
        {
            foreach (IRTCMFilter item in filters)
            {
                // Stops at the first rejection, so later filters are not asked.
                if (!item.AcceptMessage(message)) { return false; }
            }
            return true;
        }

        #endregion

        public override string ToString()
        {
            string res = "Aggregate filter: ";
            foreach (IRTCMFilter f in filters)
            {
                res += f.ToString() +" :: ";
            }
            return res;
        }
    }
}
