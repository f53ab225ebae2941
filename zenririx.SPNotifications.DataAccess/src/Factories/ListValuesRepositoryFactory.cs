/*
 * Sends the three lookup-style field types to the lookup list-values repository and every other
 * type to the plain list-values repository, both taken from the given UnitOfWork;
 * GetAllRepositiries lists the repositories behind the map.
 */
using zenririx.SPNotifications.DataAccess.Repositories.ListValues;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Factories
{
    public class ListValuesRepositoryFactory : BaseTypeRepositoryFactory<IListValuesRepository>
    {
        public ListValuesRepositoryFactory(UnitOfWork unitOfWork)
        {
            TypeRepositories = new Dictionary<string, IListValuesRepository>()
            {
                {"sbMainFolderLookup", unitOfWork.LookupListValuesRepository },
                {"sbFolderAnyItemLookup", unitOfWork.LookupListValuesRepository },
                {"Lookup", unitOfWork.LookupListValuesRepository },
                {DefaultType, unitOfWork.ListValuesRepository },
            };
        }

        public List<IListValuesRepository> GetAllRepositiries()
        {
            // Distinct uses equality, so entries that hold the same repository object appear only
            // once in the returned list.
            return TypeRepositories.Select(i => i.Value).Distinct().ToList();
        }
    }
}
