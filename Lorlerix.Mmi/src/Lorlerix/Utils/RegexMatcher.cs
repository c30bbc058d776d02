/*
 * Maps regular expressions to data strings. For a search term it returns the data of every regex
 * that matches anywhere in the term, in the order the regexes were added. Patterns added as
 * strings match case-insensitively.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Lorlerix.Utils
{
    public class RegexMatcher
    {
        private List<Regex> regexes = new List<Regex>();
        private Dictionary<Regex, string> matchedData = new Dictionary<Regex, string>();

        public void Add(string pattern, string data)
        {
            Add(new Regex(pattern, RegexOptions.IgnoreCase), data);
        }

        public void Add(Regex regex, string data)
        {
            // Adding the same Regex object twice lists it twice but keeps only the last data, so a
            // match returns that data twice.
            regexes.Add(regex);
            matchedData[regex] = data;
        }

        public void Clear()
        {
            regexes.Clear();
            matchedData.Clear();
        }

        public List<string> FindMatches(string searchTerm)
        {
            var matches = new List<string>();
            foreach (var regex in regexes)
            {
                if (regex.Match(searchTerm).Success)
                {
                    matches.Add(matchedData[regex]);
                }
            }
            return matches;
        }
    }
}
