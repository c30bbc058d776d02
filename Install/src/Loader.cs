/*
 * Turns an XML install script into an ordered list of transactions. The root element must be named
 * installer. Its transaction elements are built through a static table that maps each type
 * attribute to a builder delegate. Its include elements pull in further scripts recursively at the
 * point where they appear, so document order is kept across files. The static constructor fills
 * the table once, and RegisterTransaction can extend or override it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Install
{
    class Loader
    {
        public delegate Transaction TransactionBuilder(String name, IDictionary<String, String> parameters);
        /// <summary>
        /// Shared by all Loader instances. Type names are matched case-sensitively by the default
        /// string comparer.
        /// </summary>
        private static Dictionary<String, TransactionBuilder> transactionBuilders = new Dictionary<string,TransactionBuilder>();

        private const String cDocNode = "installer";
        private const String cIncludeNode = "include";
        private const String cTransactionNode = "transaction";
        private const String cTypeAttribute = "type";
        private const String cNameAttribute = "name";

        public List<Transaction> LoadScript(String scriptLocation)
        {
            List<Transaction> returning = new List<Transaction>();

            // Allow for paths (typically in include elements) to be interpreted as relative to input script
            String scriptPath = Path.GetDirectoryName(scriptLocation);

            Loader context = new Loader();

            XmlDocument xmlInputs = new XmlDocument();
            // With no resolver, external resources referenced by the script, such as DTDs or
            // external entities, are not fetched while loading.
            xmlInputs.XmlResolver = null;
            xmlInputs.Load(scriptLocation);

            if (xmlInputs == null)
                throw new System.ArgumentNullException("xmlInput");

            XmlElement xmlDoc = xmlInputs.DocumentElement;

            // Only the root element's name is checked here.
            if (xmlDoc.Name != cDocNode)
                throw new System.ArgumentException("Unrecognised input format", "xmlInput");

            foreach (XmlNode node in xmlDoc.ChildNodes)
            {
                // Text, comments and other non-element children are ignored, as are elements other
                // than include and transaction.
                if (node.NodeType == XmlNodeType.Element)
                {
                    if (node.Name == cIncludeNode)
                    {
                        // The include text is taken relative to the current script's folder, e.g.
                        // "common.xml" inside "C:\setup\main.xml" gives "C:\setup\common.xml".
                        // Path.Combine uses an absolute path in the element as it is.
                        String includeFile = Path.Combine(scriptPath, node.InnerText);

                        // A missing include file, or one that resolves to the current script
                        // itself, is skipped without error.
                        if (File.Exists(includeFile) && (Path.GetFullPath(scriptLocation) != Path.GetFullPath(includeFile)))
                        {
                            returning.AddRange(context.LoadScript(includeFile));
                        }
                    }
                    else if (node.Name == cTransactionNode)
                    {
                        XmlAttribute transactionType = node.Attributes[cTypeAttribute];

                        // A transaction whose type has no registered builder is skipped without
                        // error.
                        if (transactionBuilders.ContainsKey(transactionType.Value))
                        {
                            XmlAttribute transactionName = node.Attributes[cNameAttribute];

                            Dictionary<String, String> inputs = new Dictionary<String, String>();
                            foreach (XmlNode inputNode in node.ChildNodes)
                            {
                                // Each child element becomes a parameter named after the element,
                                // with its text as the value. A repeated element name keeps the
                                // last value.
                                if (inputNode.NodeType == XmlNodeType.Element)
                                    inputs[inputNode.Name] = inputNode.InnerText;
                            }

                            TransactionBuilder transactionConstructor = transactionBuilders[transactionType.Value];
                            returning.Add(transactionConstructor(transactionName.Value, inputs));
                        }
                    }
                }
            }

            return returning;
        }

        /// <summary>
        /// Allow for registration of other classes to handle transactions of particular types
        /// </summary>
        /// <param name="transactionType">Name of type used in transaction definition</param>
        /// <param name="builder">Constructor for the class handling transactions of specified type</param>
        public static void RegisterTransaction(String transactionType, TransactionBuilder builder)
        {
            // Indexer assignment lets a later registration replace an existing builder for the
            // same type instead of throwing.
            transactionBuilders[transactionType] = builder;
        }

        /// <summary>
        /// Runs once before Loader is first used, so the built-in types are registered before any
        /// LoadScript call.
        /// </summary>
        static Loader()
        {
            RegisterTransaction("Backup", new TransactionBuilder(BackupTransaction.Constructor));
            RegisterTransaction("ReplaceContent", new TransactionBuilder(ReplaceContentTransaction.Constructor));
            RegisterTransaction("MergeContent", new TransactionBuilder(MergeContentTransaction.Constructor));
            RegisterTransaction("Exec", new TransactionBuilder(ExecTransaction.Constructor));
            RegisterTransaction("ServiceInstaller", new TransactionBuilder(ServiceInstallerTransaction.Constructor));
            RegisterTransaction("EnsureAccess", new TransactionBuilder(EnsureAccessTransaction.Constructor));
            RegisterTransaction("Copy", new TransactionBuilder(CopyTransaction.Constructor));
            RegisterTransaction("CopyExisting", new TransactionBuilder(CopyExistingTransaction.Constructor));
            RegisterTransaction("Remove", new TransactionBuilder(RemoveTransaction.Constructor));
            RegisterTransaction("Cleanup", new TransactionBuilder(CleanupTransaction.Constructor));
            RegisterTransaction("Firewall", new TransactionBuilder(FirewallTransaction.Constructor));
        }
    }
}
