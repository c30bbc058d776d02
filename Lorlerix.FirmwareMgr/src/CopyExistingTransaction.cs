/*
 * A copy transaction whose forceCopy is false, so the base copies a match only when Utils.Exists
 * reports it.
 */
using System.Collections.Generic;

namespace Lorlerix.FirmwareMgr
{
    public class CopyExistingTransaction : CopyTransaction
    {
        /// <summary>
        /// The new modifier hides the base factory, so registering this type's Constructor creates
        /// this subclass.
        /// </summary>
        public static new Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            Transaction.AssertParameters(parameters, new string[] { "source", "destination" });
            return new CopyExistingTransaction(name, parameters);
        }

        public CopyExistingTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters)
        {
            forceCopy = false;
        }
    }
}
