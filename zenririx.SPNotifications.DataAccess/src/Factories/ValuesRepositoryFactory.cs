/*
 * Picks the aggregation values repository for a field type: Number and Currency share the number
 * repository, DateTime and Text each get their own, and any other type falls back to the count
 * repository.
 */
using zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values;
using System.Collections.Generic;

namespace zenririx.SPNotifications.DataAccess.Factories
{
    public class ValuesRepositoryFactory : BaseTypeRepositoryFactory<IValuesRepository>
    {
        public ValuesRepositoryFactory(UnitOfWork unitOfWork)
        {
            TypeRepositories = new Dictionary<string, IValuesRepository>()
            {
                {"Number", unitOfWork.NumberValuesRepository },
                {"Currency", unitOfWork.NumberValuesRepository },
                {"DateTime", unitOfWork.DateTimeValuesRepository },
                {"Text", unitOfWork.StringValuesRepository },
                {DefaultType, unitOfWork.CountValuesRepository },
            };
        }
    }
}
