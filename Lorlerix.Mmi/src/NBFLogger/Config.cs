using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lorlerix.NBFLogger
{
    /// <summary>
    /// The inputs the data logger records, in the order they are loaded.
    /// </summary>
    [XmlRoot("LoggerConfig")]
    public class Config : IEnumerable<InputConfig>
    {
        private List<InputConfig> inputs = new List<InputConfig>();

        public void Add(InputConfig input)
        {
            inputs.Add(input);
        }

        public IEnumerator<InputConfig> GetEnumerator()
        {
            return inputs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return inputs.GetEnumerator();
        }
    }
}
