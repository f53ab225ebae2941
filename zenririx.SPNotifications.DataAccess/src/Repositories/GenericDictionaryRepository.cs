/*
 * Adds lookup by system name to the base repository for dictionary entities.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class GenericDictionaryRepository<T> : GenericRepository<T> where T : DictionaryModel
    {
        public GenericDictionaryRepository(NotificationsContext context)
            : base(context)
        {

        }

        public T GetBySystemName(string systemName)
        {
            // Returns the first entity with that system name, or null when none matches.
            return dbSet.FirstOrDefault(x=> x.SystemName == systemName);
        }
    }
}
