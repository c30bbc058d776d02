/*
 * Lazily yields the lines of a string through StringReader.ReadLine, which treats "\r\n", "\n" and
 * "\r" each as one break, so no empty entries appear between CR and LF; null input yields nothing.
 */
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;
using System.IO;
using System.Net.Sockets;

namespace Lorlerix.API.NMEAFilter
{
    static class NMEAFilterUtility
    {
        public static IEnumerable<string> SplitToLines(string input)
        {
            if (input == null)
            {
                yield break;
            }
            using (System.IO.StringReader reader = new System.IO.StringReader(input))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    yield return line;
                }
            }
        }
    }
}
