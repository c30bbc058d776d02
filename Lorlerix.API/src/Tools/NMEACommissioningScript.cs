/*
 * Builds a CommandScript from an XML document whose root must be "script". Root timeout and
 * mininterval attributes give millisecond defaults that each "command" element may override. Each
 * command element gives a message and response text and an optional fail flag. A command becomes a
 * StdDeviceCommand, wrapped in MinimumIntervalCommand when its interval is positive, and commands
 * are added in document order.
 */
using System;
using System.Xml;
using Lorlerix.API.Tools.Commands;

namespace Lorlerix.API.Tools {
    public class NMEACommissioningScript
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="NMEACommissioningScript"/> class.
        /// </summary>
        public NMEACommissioningScript() {
        }

        /// <summary>
        /// Creates a script from the contents of the given file
        /// </summary>
        /// <param name="inputPath">The path to the file.</param>
        /// <returns></returns>
        public CommandScript LoadFromXML(string inputPath)
        {
            // The file stream is disposed whether parsing finishes or throws.
            using (System.IO.Stream input = System.IO.File.OpenRead(inputPath))
                return LoadFromXML(input);
        }

        /// <summary>
        /// Creates a script from the contents of the given stream
        /// </summary>
        /// <param name="input">The input stream.</param>
        /// <returns></returns>
        public CommandScript LoadFromXML(System.IO.Stream input)
        {
            CommandScript script = new CommandScript();
            // load document
            XmlDocument doc = new XmlDocument();
            // With a null resolver, loading does not fetch external entities or DTDs.
            doc.XmlResolver = null;
            doc.Load(input);
            XmlElement e = doc.DocumentElement;

            if (e.Name != "script")
                throw new XmlException("root element was " + e.Name + ", not 'script'");

            // Both defaults are 0 when the root attribute is absent or not a valid int.
            int globalTimeout = Numeric(e, "timeout", 0);
            int globalInterval = Numeric(e, "mininterval", 0);
            foreach (XmlNode child in e.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element) continue;
                if (child.Name != "command") continue;
                // A command with no message element sends an empty string, and without a response
                // element the response defaults to ".*".
                string msg = "";
                string rsp = ".*";
                foreach (XmlNode cmd in child.ChildNodes)
                {
                    // If an element is repeated, the last one wins.
                    if (cmd.Name == "message") msg = cmd.InnerText.Trim();
                    if (cmd.Name == "response") rsp = cmd.InnerText.Trim();
                }
                int timeout = Numeric(child, "timeout", globalTimeout);
                int interval = Numeric(child, "mininterval", globalInterval);
                bool failScript = false;
                XmlAttribute fail = child.Attributes["fail"];
                // Only a case-insensitive "true" marks the command as failing the script; any
                // other value leaves it false.
                if (fail != null) failScript = fail.Value.ToLower() == "true";

                // For example, timeout="500" on the root and none on a command gives a 500 ms time
                // to live, while a timeout of 0 gives TimeSpan.Zero.
                TimeSpan ttl = TimeSpan.FromMilliseconds(timeout);
                StdDeviceCommand cmdObj = new StdDeviceCommand(msg, rsp, ttl);
                // A zero or negative interval adds the command without the wrapper.
                if (interval > 0)
                {
                    TimeSpan minInterval = TimeSpan.FromMilliseconds(interval);
                    script.AddCommand(new MinimumIntervalCommand(minInterval, cmdObj), failScript);
                }
                else script.AddCommand(cmdObj, failScript);
            }
            return script;
        }

        /// <summary>
        /// Returns the default when the attribute is missing or fails int.Parse. For example,
        /// "abc", "1.5" or an out-of-range value falls back to the default instead of throwing.
        /// </summary>
        private int Numeric(XmlNode node, string attrName, int theDefault)
        {
            int def = theDefault;
            XmlAttribute a = node.Attributes[attrName];
            if (a != null)
            {
                try
                {
                    def = int.Parse(a.Value);
                }
                catch
                {
                }
            }
            return def;
        }
    }
}
