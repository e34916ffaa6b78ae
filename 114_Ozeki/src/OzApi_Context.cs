/*
 * Holds per-execution state passed between API commands: string variables, named object lists and
 * a one-way termination flag. Each dictionary is guarded by its own lock. SetArray also publishes
 * the list's size as a variable, so the size can be read like any other value.
 */
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Base class for parameter passing.
    /// </summary>
    public class OzApi_Context
    {
        public OzC User;
        private Dictionary<string, string> _variables; //there will be only unique names
        private Dictionary<string, List<object>> _arrays;

        public bool Terminated { get; private set; }

        public OzApi_Context()
        {
            _variables = new Dictionary<string, string>();
            _arrays = new Dictionary<string, List<object>>();
        }

        /// <summary>
        /// Keeps the caller's dictionary itself rather than a copy, so variables set here are
        /// visible to whoever supplied it.
        /// </summary>
        protected OzApi_Context(Dictionary<string, string> variables)
        {
            _variables = variables;
            _arrays = new Dictionary<string, List<object>>();
        }

        public void SetVar(string varName, string value)
        {
            lock (_variables)
            {
                _variables[varName] = value;
            }
        }

        /// <summary>
        /// Returns null for an unknown name, which cannot be told apart from a stored null.
        /// </summary>
        public virtual string GetVar(string varName)
        {
            lock (_variables)
            {
                if (_variables.ContainsKey(varName))
                {
                    return _variables[varName];
                }
                return null;
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while other threads
        /// keep writing.
        /// </summary>
        public Dictionary<string, string> GetVars()
        {
            Dictionary<string, string> vars = new Dictionary<string, string>();
            lock (_variables)
            {
                foreach (KeyValuePair<string, string> keyValue in _variables)
                {
                    vars.Add(keyValue.Key, keyValue.Value);
                }
                return vars;
            }
        }

        public void SetArray(string arrayName, List<object> items)
        {
            lock (_arrays)
            {
                _arrays[arrayName] = items;
            }

            // For example, SetArray("rows", a list of three items) also sets the variable
            // rows.count to "3". The array lock is released before the variable lock is taken.
            SetVar(arrayName + ".count", items.Count.ToString());
        }

        public List<object> GetArray(string arrayName)
        {
            lock (_arrays)
            {
                if (_arrays.ContainsKey(arrayName))
                {
                    return _arrays[arrayName];
                }
                // An unknown name gets a fresh empty list that is not stored, so adding to it
                // changes nothing in the context.
                return new List<object>();
            }
        }

        /// <summary>
        /// Terminated can only change from false to true.
        /// </summary>
        public void SetTerminated()
        {
            Terminated = true;
        }
    }
}
