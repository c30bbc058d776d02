/*
 * Holds the firmware update records read from an XML list of OEM-CARD elements and finds the
 * record for a given card. ReadDataFromXmlFile streams the file and adds one UpdatesInfo per
 * closed OEM-CARD element, with that element's attributes and its SourceFile and
 * PostInstallCommand texts. Find searches the loaded records in file order and returns the first
 * usable match. Records loaded by earlier reads stay in the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Lorlerix.FirmwareMgr
{
    public class UpdatesInfoList
    {
        /// <summary>
        /// Class to hold the text attributes of an OEM (firmware) Update
        /// </summary>
        public class UpdatesInfo
        {
            public string cardType;
            public string cardName;
            public string firmwareVersion;
            public string decoderVersion;
            public string portNumber;
            /// <summary>
            /// Filled from each SourceFile element in the order it appears; a record with an empty
            /// list is never returned by Find.
            /// </summary>
            public List<string> sourceFiles = new List<string>();
            public List<string> postInstallCommands = new List<string>();
        }

        /// <summary>
        /// Generic list of firmware updates available
        /// </summary>
        private List<UpdatesInfo> updatesInfoList;

        public UpdatesInfoList()
        {
            updatesInfoList = new List<UpdatesInfo>();
        }

        public UpdatesInfoList(string xmlfile)
        {
            updatesInfoList = new List<UpdatesInfo>();
            ReadDataFromXmlFile(xmlfile);
        }

        public int Count
        {
            get { return updatesInfoList.Count; }
        }

        /// <summary>
        /// Locate the update info for a given card type and card name
        /// </summary>
        /// <param name="cardType"></param>
        /// <param name="cardName"></param>
        /// <returns></returns>
        public UpdatesInfo Find(string cardType, string cardName)
        {
            // Takes the first match in load order, so a later record for the same card is never
            // returned.
            for (int i = 0; i < updatesInfoList.Count; i++)
            {
                UpdatesInfo upd = updatesInfoList[i];
                // A record needs both a port number and at least one source file to be a candidate
                // at all.
                if (String.IsNullOrEmpty(upd.portNumber)) continue;
                if (upd.sourceFiles.Count == 0) continue;

                if (cardType == "GNSS")
                {
                    // GNSS cards match on the first four characters of the requested name,
                    // appearing anywhere in the stored name; for example, "ABCD-2" matches a
                    // stored "XABCD-1".
                    if ((upd.cardType == cardType) && upd.cardName.Contains(cardName.Substring(0, 4)))
                    {
                        return upd;
                    }
                }
                else
                {
                    if ((upd.cardType == cardType) && (upd.cardName == cardName))
                    {
                        return upd;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Read the firmware updates information, which is held in an xml file.
        /// Each record is an "OEM-CARD"
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public bool ReadDataFromXmlFile(string filepath)
        {
            // A null or missing path returns false and leaves the existing records untouched.
            if (filepath == null || !File.Exists(filepath))
            {
                return false;
            }
            using (XmlReader reader = XmlReader.Create(filepath))
            {
                try
                {
                    UpdatesInfo updateInfo = null;
                    while (reader.Read())
                    {
                        // The root container carries no data, so the loop moves on.
                        if (reader.IsStartElement() && reader.Name == "OEM-CARDS") { continue; }

                        if (reader.IsStartElement() && reader.Name == "OEM-CARD")
                        {
                            // Starting a new record here means the SourceFile and
                            // PostInstallCommand elements that follow are attached to this
                            // OEM-CARD.
                            updateInfo = new UpdatesInfo();
                            updateInfo.cardType = reader.GetAttribute("CardType");
                            updateInfo.cardName = reader.GetAttribute("CardName");
                            updateInfo.firmwareVersion = reader.GetAttribute("FirmwareVersion");
                            updateInfo.portNumber = reader.GetAttribute("PortNumber");
                            updateInfo.decoderVersion = reader.GetAttribute("DecoderVersion");
                        }
                        if (reader.IsStartElement() && reader.Name == "SourceFile")
                        {
                            // ReadString collects the element's text content.
                            updateInfo.sourceFiles.Add(reader.ReadString());
                        }
                        if (reader.IsStartElement() && reader.Name == "PostInstallCommand")
                        {
                            updateInfo.postInstallCommands.Add(reader.ReadString());
                        }
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "OEM-CARD")
                        {
                            // A record is added only when its closing tag is reached.
                            updatesInfoList.Add(updateInfo);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any parse failure empties the whole list, including records loaded by
                    // earlier calls, so callers see either a full load or nothing.
                    updatesInfoList.Clear();
                    return false;
                }
            }
            return true;
        }
    }
}
