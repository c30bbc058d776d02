/*
 * Carries the L-band access settings (enable flag, service code, new format code and RTCM message
 * type list) as a remote message. It can be copied from any ILBandAccess, and the base class
 * flattens it to or rebuilds it from a binary stream through the three Subclass members. Those
 * members must keep the same field order: the bool, the two strings, an Int32 count, then one
 * Int32 per message type.
 */
using System;
using System.Collections.Generic;
using System.IO;

using IXMETRA;

namespace Lorlerix.API.CorrectionDevice
{
    //***************************************************************************

    internal class RemoteAccess : RemoteLBandMessage, ILBandAccess
    {
        public RemoteAccess()
        {
            // default ctor.
        }

        public RemoteAccess(ILBandAccess info) : base(info)
        {
            enabled = info.AccessEnabled;
            serviceCode = info.ServiceCode;
            newFormatCode = info.NewFormatCode;
            rtcmMessageTypes = info.RTCMMessageTypes;
        }

        private bool enabled;
        private string serviceCode;
        private string newFormatCode;
        private List<int> rtcmMessageTypes = new List<int>();

        #region ILBandAccess Members

        public bool AccessEnabled
        {
            get { return enabled; }
        }

        public string ServiceCode
        {
            get { return serviceCode; }
        }

        public string NewFormatCode
        {
            get { return newFormatCode; }
        }

        public List<int> RTCMMessageTypes
        {
            get { return rtcmMessageTypes; }
        }
        #endregion

        protected override int SubclassBytesRequired
        {
            get
            {
                int bytes = 0;
                bytes += enabled.BytesRequired();
                bytes += serviceCode.BytesRequired();
                bytes += newFormatCode.BytesRequired();
                // Four bytes for the list count written ahead of the entries; with three message
                // types these two lines add 4 + 3 * 4 = 16 bytes to the three scalar fields.
                bytes += sizeof(int);
                bytes += sizeof(int) * rtcmMessageTypes.Count;

                return bytes;
            }
        }

        protected override bool SubclassReadFrom(BinaryReader reader)
        {
            enabled = reader.ReadBoolean();
            serviceCode = reader.ReadString();
            newFormatCode = reader.ReadString();
            int count = reader.ReadInt32();
            // Entries are appended to the list already held, so reading into an object that
            // already has types keeps the old ones in front of the new.
            for (int i = 0; i < count; ++i)
            {
                rtcmMessageTypes.Add(reader.ReadInt32());
            }
            return true;
        }

        protected override void SubclassWriteTo(BinaryWriter writer)
        {
            writer.Write(enabled);
            writer.Write(serviceCode);
            writer.Write(newFormatCode);
            writer.Write(rtcmMessageTypes.Count);
            foreach (int id in rtcmMessageTypes)
            {
                writer.Write(id);
            }
        }
    }
}
