/*
 * Maps type names to repositories through a dictionary that each subclass fills in its
 * constructor, and returns the "Default" entry for any type name that has no entry.
 */
using System.Collections.Generic;

namespace zenririx.SPNotifications.DataAccess.Factories
{
    public abstract class BaseTypeRepositoryFactory<T>
    {
        protected const string DefaultType = "Default";

        protected Dictionary<string, T> TypeRepositories { get; set; }

        public T GetRepository(string type)
        {
            // A null type makes TryGetValue throw, and a dictionary with no Default entry makes
            // the fallback throw.
            if (!TypeRepositories.TryGetValue(type, out T repository))
            {
                return TypeRepositories[DefaultType];
            }
            return repository;
        }
    }
}
