/*
 * Contract for named variables that are initialised, read and set by name, and listed by name.
 */
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerExpressions.ActionsStorages
{
    public interface IVariableStorage
    {
        void Init(string name, object value);

        object GetValue(string name);

        void SetValue(string name, object value);

        List<string> GetNames();
    }
}
