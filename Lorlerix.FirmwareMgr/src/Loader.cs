/*
 * Turns an XML installer script into an ordered list of Transaction objects. LoadScript requires
 * the root element to be "installer" and walks its child elements in document order. An "include"
 * element loads another script from the including script's folder and splices its transactions in
 * at that point. A "transaction" element is handed to the builder registered for its "type"
 * attribute. The builder table is static, shared by every Loader, and is filled by the static
 * constructor before first use; RegisterTransaction can add or replace entries later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Lorlerix.FirmwareMgr
{
    class Loader
    {
        private const string cDocNode = "installer";
        private const string cIncludeNode = "include";
        private const string cTransactionNode = "transaction";
        private const string cTypeAttribute = "type";
        private const string cNameAttribute = "name";

        /// <summary>
        /// Factory signature each transaction type registers; it receives the element's "name"
        /// attribute and its child-element parameters.
        /// </summary>
        public delegate Transaction TransactionBuilder(string name, IDictionary<string, string> parameters);

        /// <summary>
        /// Keyed by the script's "type" attribute value using ordinal, case-sensitive comparison,
        /// so "backup" does not match "Backup".
        /// </summary>
        private static Dictionary<string, TransactionBuilder> transactionBuilders = new Dictionary<string, TransactionBuilder>();

        public List<Transaction> LoadScript(string scriptLocation)
        {
            List<Transaction> transactions = new List<Transaction>();

            // Include paths are resolved against this folder, not against the process working
            // directory.
            string scriptFolder = Path.GetDirectoryName(scriptLocation);

            XmlDocument xmlInput = new XmlDocument();
            xmlInput.Load(scriptLocation);

            if (xmlInput == null)
            {
                throw new System.ArgumentNullException("xmlInput");
            }

            XmlElement rootElement = xmlInput.DocumentElement;

            if (rootElement.Name != cDocNode)
            {
                throw new System.ArgumentException("Unrecognised input format", "xmlInput");
            }

            // Comments, whitespace and text nodes are skipped, and so is any element that is
            // neither "include" nor "transaction".
            foreach (XmlNode node in rootElement.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    if (node.Name == cIncludeNode)
                    {
                        // The element's text is the include path, combined with the folder of the
                        // script that holds it.
                        string file = Path.Combine(scriptFolder, node.InnerText);

                        // Avoid circular references.
                        if (File.Exists(file) && Path.GetFullPath(scriptLocation) != Path.GetFullPath(file))
                        {
                            // A fresh Loader parses the included script, and its results are
                            // inserted at the include's position, so the final order follows
                            // document order across files.
                            transactions.AddRange(new Loader().LoadScript(file));
                        }
                    }
                    else if (node.Name == cTransactionNode)
                    {
                        XmlAttribute type = node.Attributes[cTypeAttribute];
                        // A transaction whose type has no registered builder is skipped without
                        // any error.
                        if (transactionBuilders.ContainsKey(type.Value))
                        {
                            XmlAttribute name = node.Attributes[cNameAttribute];

                            Dictionary<string, string> parameters = new Dictionary<string, string>();
                            // Each child element becomes one parameter named after the element,
                            // holding its text; a repeated element name keeps only the last value.
                            foreach (XmlNode paramNode in node.ChildNodes)
                            {
                                if (paramNode.NodeType == XmlNodeType.Element)
                                {
                                    parameters[paramNode.Name] = paramNode.InnerText;
                                }
                            }

                            TransactionBuilder builder = transactionBuilders[type.Value];
                            transactions.Add(builder(name.Value, parameters));
                        }
                    }
                }
            }

            return transactions;
        }

        /// <summary>
        /// Adding an existing type replaces its builder, so callers can override the built-in
        /// types.
        /// </summary>
        public static void RegisterTransaction(string transactionType, TransactionBuilder builder)
        {
            transactionBuilders[transactionType] = builder;
        }

        /// <summary>
        /// Runs once before the Loader type is first used, so the built-in types are present before
        /// any script is parsed.
        /// </summary>
        static Loader()
        {
            RegisterTransaction("Backup", BackupTransaction.Constructor);
            RegisterTransaction("ReplaceContent", ReplaceContentTransaction.Constructor);
            RegisterTransaction("MergeContent", MergeContentTransaction.Constructor);
            RegisterTransaction("Exec", ExecTransaction.Constructor);
            RegisterTransaction("ServiceInstaller", ServiceInstallerTransaction.Constructor);
            RegisterTransaction("EnsureAccess", EnsureAccessTransaction.Constructor);
            RegisterTransaction("Copy", CopyTransaction.Constructor);
            RegisterTransaction("CopyExisting", CopyExistingTransaction.Constructor);
            RegisterTransaction("Remove", RemoveTransaction.Constructor);
            RegisterTransaction("Cleanup", CleanupTransaction.Constructor);
            RegisterTransaction("Firewall", FirewallTransaction.Constructor);
        }
    }
}
