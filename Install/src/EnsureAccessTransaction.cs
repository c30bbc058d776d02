/*
 * Registers a step that requires "path" and "user" parameters; its execute and unwind bodies are
 * empty, so running or unwinding it changes nothing.
 */
using System.Collections.Generic;

namespace Install
{
    public class EnsureAccessTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "path", "user");
            return new EnsureAccessTransaction(name, parameters);
        }

        public EnsureAccessTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
        }

        protected override void DoExecute()
        {
        }

        protected override void DoUnwind()
        {
        }
    }
}
