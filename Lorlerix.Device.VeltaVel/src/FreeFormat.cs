/*
 * Holds a text reply split into lines on '\n', with line access by index and a check for one exact
 * header line.
 */
using System;

using Lorlerix.API;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// Summary description for FreeFormat.
	/// </summary>
	public class FreeFormat : GPSInfo, IWelterexInfo
	{
        //------------------------------------------------------------
        public static string Type = "FREEFORMAT";
        public static int Ident = 9999;
        //------------------------------------------------------------
        private bool isInfo;
        private string[] theArray;
        //------------------------------------------------------------
        public FreeFormat() : base(Ident, Type, Type)
        {
            Zero();
        }
        public void Zero()
        {
            isInfo = false;
        }
        /// <summary>
        /// A first line shorter than seven characters makes the index throw, so SetFrom returns
        /// false, yet theArray still holds the split lines. Until a split succeeds, theArray is
        /// null and NmrLine and GetLine throw.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            Zero();

            try
            {
                theArray = message.Data.DirectString().Split('\n');

                int txtLen = theArray.Length;
                if (txtLen < 1)
                    return false;

                isInfo = theArray[0][6] == '&';
            }
            catch(Exception)
            {
                Zero();
                return false;
            }

            return true;
        }
        public int NmrLine()
        {
            return theArray.Length;
        }
        public string GetLine(int i)
        {
            return theArray[i];
        }
        public bool IsVersionFile()
        {
            string hdr="$PolaR&: GetVersionFile ";

            if(theArray.Length < 1)
                return false;

            // The comparison is exact, so a first line ending in '\r' from CRLF text does not
            // match.
            return theArray[0] == hdr;
        }
	}
}
