/*
 * Pairs a code string with a list of PositionService entries; both constructors start with a
 * non-null list, and the parameterless one leaves Code null.
 */
using System.Collections.Generic;


namespace Lorlerix.API
{
    public class AccessCodeMapping
    {
        public AccessCodeMapping()
        {
            Services    = new List<PositionService>();
        }
        public AccessCodeMapping(string code, params PositionService[] services)
        {
            Code                = code;
            // Copies the params array into a new list, so later changes to Services do not touch
            // the caller's array.
            Services            = new List<PositionService>(services);
        }

        public string               Code{ get; set; } 
        public List<PositionService> Services { get; set; }    
    }
}
