/*
 * Accepts an RTCM message only when its header ident is in a list of accepted types that can be
 * edited at runtime.
 */
using System;
using System.Collections.Generic;
using IXMETRA.IO.RTCM;

namespace Lorlerix.API.Tools
{
    public class TypedRTCMFilter : IRTCMFilter
    {
        private List<int> acceptedTypes = new List<int>();

        public TypedRTCMFilter()
        { }

        public TypedRTCMFilter(IEnumerable<int> types)
        {
            // A null sequence makes AddRange throw.
            acceptedTypes.AddRange(types);
        }

        public void AddType(int type)
        {
            acceptedTypes.Add(type);
        }

        public void RemoveType(int type)
        {
            // Removes one occurrence only, so a type added twice stays accepted after one
            // RemoveType.
            acceptedTypes.Remove(type);
        }

        public void ClearTypes()
        {
            acceptedTypes.Clear();
        }

        #region IRTCMFilter Members

        public bool AcceptMessage(Message message)
        {
            // An empty list, including after ClearTypes, rejects every message.
            return acceptedTypes.Contains(message.TheHeader.ident);
        }

        #endregion

        public override string ToString()
        {
            string res = "Type filter: ";
            foreach (int i in acceptedTypes )
            {
                res += i.ToString() + ", ";
            }
            return res;
        }
    }
}
