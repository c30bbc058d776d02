/*
 * Loads per-card firmware and decoder version records from an XML file into an in-memory list with
 * indexed reads that tolerate an index past the end. ReadDataFromXmlFile turns each OEM-CARD
 * element into a VersionInfo built from its attributes, and the constructor that takes a path
 * simply calls it.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace Lorlerix.FirmwareMgr
{	
    public class VersionInfoList
    {
        #region Public Members
        /// <summary>
        /// Holds the attribute values as read; a missing attribute leaves its field null.
        /// </summary>
        public struct VersionInfo
        {           
            public string cardType;
            public string cardName;
            public string currentFirmwareVersion;
            public string currentDecoderVersion;
        }
        #endregion

        #region Constructors
        public VersionInfoList()
        {
            this.versionInfoList = new List<VersionInfo>();
        }

        public VersionInfoList(string xmlfile)
        {
            this.versionInfoList = new List<VersionInfo>();
            this.ReadDataFromXmlFile(xmlfile);
        }
        #endregion

        #region property
        public VersionInfo this[int index]
        {
            get
            {
                // An index at or past Count yields a default VersionInfo with all fields null
                // instead of throwing.
                if (index < this.versionInfoList.Count)
                    return this.versionInfoList[index];
                return new VersionInfo();
            }
        }
        #endregion

        #region property

        public int Count
        {
            get
            {
                return this.versionInfoList.Count;
            }
        }
        #endregion

        #region Private and Public Methods
        /// <summary>
        /// Returns false with the list unchanged for a null or missing path. Entries are appended,
        /// so a second call adds to what is already loaded. A parse error clears the whole list,
        /// earlier loads included, and returns false. Opening the reader sits outside the try, so
        /// errors there reach the caller.
        /// </summary>
        public bool ReadDataFromXmlFile(string filepath)
        {
            if (filepath == null || (File.Exists(filepath) == false))
                return false;
            using(XmlReader reader = XmlReader.Create(filepath))
            {
                try
                {
                    while (reader.Read())
                    {
                        if (reader.IsStartElement())
                        {   
                            // The OEM-CARDS wrapper and any other element are passed over, and
                            // only OEM-CARD adds an entry. For example, <OEM-CARD CardType="A"
                            // CardName="B"/> gives one item with both version fields null.
                            if (reader.Name == "OEM-CARDS")
                            {
                                // do nothing, just ignore to stay in the loop
                            }
                            else if (reader.Name == "OEM-CARD")
                            {
                                VersionInfo item = new VersionInfo();
                                item.cardType = reader.GetAttribute("CardType");
                                item.cardName = reader.GetAttribute("CardName");
                                item.currentFirmwareVersion = reader.GetAttribute("FirmwareVersion");
                                item.currentDecoderVersion = reader.GetAttribute("DecoderVersion");

                                this.versionInfoList.Add(item);
                            }
                        }
                    }
                }
                catch
                {
                    // seems to be an incorrectly formatted file
                    this.versionInfoList.Clear();
                    return false;
                }
            }
            return true;
        }

        #endregion // Private and Public Methods

        #region Private Members

        private List<VersionInfo> versionInfoList;

        #endregion
    }
}
