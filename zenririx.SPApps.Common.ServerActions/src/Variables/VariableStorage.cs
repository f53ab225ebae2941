/*
 * Keeps named variables in a dictionary: Init creates or overwrites a name, SetValue changes only
 * an existing one, and GetValue reads one, so a name must go through Init before SetValue or
 * GetValue can succeed.
 */
using zenririx.SPApps.Common.ServerExpressions.ActionsStorages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions.Variables
{
    public class VariableStorage : IVariableStorage
    {
        /// <summary>
        /// Uses the default string comparer, so names are case-sensitive, and a null name makes the
        /// dictionary calls throw.
        /// </summary>
        private Dictionary<string, object> _storage = new Dictionary<string, object>();
        public VariableStorage()
        {
        }

        /// <summary>
        /// Never fails on an existing name; it replaces the value, so calling Init again resets the
        /// variable.
        /// </summary>
        public void Init(string name, object value)
        {
            if (_storage.TryGetValue(name, out object val) == false)
            {
                _storage.Add(name, value);
            }
            else
            {
                _storage[name] = value;
            }
        }

        public object GetValue(string name)
        {
            if (_storage.TryGetValue(name, out object val) == false)
            {
                throw new Exception($"Variable {name} not exist. Please initialize ");
            }
            return val;
        }

        /// <summary>
        /// Unlike Init, this throws for a name that has not been initialized.
        /// </summary>
        public void SetValue(string name, object value)
        {
            if (_storage.TryGetValue(name, out object val) == false)
            {
                throw new Exception($"Variable with name {name} is not initilized. Please initialize it first");
            }
            _storage[name] = value;
        }

        /// <summary>
        /// Returns a new list of the current names, so callers can iterate over it while the
        /// storage changes.
        /// </summary>
        public List<string> GetNames()
        {
            return _storage.Keys.ToList();
        }
    }
}
