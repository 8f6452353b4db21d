// Stand-in for the outside SLang library's SEnvironment: the symbols a condition can name.
using System.Collections.Generic;
using SLang.Base;

namespace SLang.Environment
{
    public class SEnvironment
    {
        private Dictionary<string, ISObject> bindings = new Dictionary<string, ISObject>();

        /// <summary>
        /// Starts with the built-ins bound; Associate may rebind them.
        /// </summary>
        public SEnvironment()
        {
            BuiltIns.AssociateAll(this);
        }

        /// <summary>
        /// Binds symbol to value, replacing an earlier binding. Expressions parsed before keep
        /// the object they were parsed with.
        /// </summary>
        public void Associate(string symbol, ISObject value)
        {
            bindings[symbol] = value;
        }

        internal bool TryLookup(string symbol, out ISObject value)
        {
            return bindings.TryGetValue(symbol, out value);
        }
    }
}
