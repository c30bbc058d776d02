/*
 * Base class for one step of an install script. Each step has a name and a copy of its string
 * parameters, and it runs against an Installer context that must be assigned before Execute or
 * Unwind is called. Subclasses supply the actual work in DoExecute and the reversal in DoUnwind,
 * and they use the helpers to read parameters with defaults or to require them.
 */
using System.Collections.Generic;

namespace Lorlerix.FirmwareMgr
{
    public abstract class Transaction
    {
        public Transaction(string name, IDictionary<string, string> parameters)
        {
            Name = name;
            // Copies the dictionary, so later changes to the caller's dictionary do not reach this
            // transaction.
            Parameters = new Dictionary<string, string>(parameters);
            Context = null;
        }

        public string Name { get; private set; }
        public IDictionary<string, string> Parameters { get; private set; }
        public Installer Context { get; set; }
        public bool CanFail { get; private set; }

        public void Execute()
        {
            if (Context == null)
            {
                throw new TransactionException(this, "No installation context defined");
            }

            // Read on every Execute; only the exact lowercase string "true" turns it on, so "True"
            // or "1" count as false.
            CanFail = (GetParameter("canfail", "false") == "true");

            DoExecute();
        }

        protected abstract void DoExecute();

        public void Unwind()
        {
            if (Context == null)
            {
                throw new TransactionException(this, "No installation context defined");
            }

            DoUnwind();
        }

        protected abstract void DoUnwind();

        /// <summary>
        /// Returns the default only when the key is absent; a key that is present with an empty
        /// value returns the empty string.
        /// </summary>
        protected string GetParameter(string parameter, string defaultValue)
        {
            if (Parameters.ContainsKey(parameter))
            {
                return Parameters[parameter];
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Throws on the first required key that is missing and reports that key's name as the
        /// argument name.
        /// </summary>
        protected static void AssertParameters(IDictionary<string, string> parameters, params string[] assertions)
        {
            foreach (string parameter in assertions)
            {
                if (!parameters.ContainsKey(parameter))
                {
                    throw new System.ArgumentException("Input parameter not defined", parameter);
                }
            }
        }

        protected void LogOutput(ProcessStarter processStarter, string text)
        {
            Utils.Log(LogVerbosity.Detailed, "Program output: " + text);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
