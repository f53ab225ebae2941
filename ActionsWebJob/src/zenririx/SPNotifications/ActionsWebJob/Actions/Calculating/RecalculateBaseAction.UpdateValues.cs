using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Factories;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Calculating
{
    public abstract partial class RecalculateBaseAction
    {
        /// <summary>
        /// Stores one loaded batch of values: per change log column, each repository keeps the
        /// values of its own kind and writes only those whose raw value or check-out state changed
        /// (so an unchanged item keeps its LastChangeLogToken), then the unit of work is saved.
        /// </summary>
        protected void UpdateValues(UnitOfWork unitOfWork, IEnumerable<BaseListValue> values)
        {
            var repositories = new ListValuesRepositoryFactory(unitOfWork).GetAllRepositiries();

            foreach (var column in values.GroupBy(value => new { value.ChangeLogId, value.FieldName }))
            {
                var changeLog = unitOfWork.ChangeLogRepository.GetByID(column.Key.ChangeLogId);
                repositories.ForEach(repository => repository.AddOrUpdate(column.ToList(), changeLog, column.Key.FieldName));
            }

            unitOfWork.Save();
        }
    }
}
