/*
 * Adds the triggering action's tenant, solution, web and list URLs, title, description and trigger
 * type to every telemetry record built by GetLogInfo.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;

namespace zenririx.SPNotifications.Common.TriggeringActions.Logger
{
	public abstract class GenericTriggerringActionsLogger<T> : BaseGenericLogger<T> where T : TriggeringActionBase
	{
		protected GenericTriggerringActionsLogger(T entity) : base(entity)
		{
			
		}

		public override TelemetryInfo GetLogInfo()
		{
			var result = base.GetLogInfo();

			// With no entity, only the base properties are returned; the URL, title and
			// description values are copied as they are, not converted.
			if (this.Entity != null)
			{
				result.Properties["TenantId"] = this.Entity.TenantId.ToString();
				result.Properties["SPServiceApplicationId"] = this.Entity.SolutionId.ToString();
				result.Properties["WebUrl"] = this.Entity.WebUrl;
				result.Properties["ListUrl"] = this.Entity.TargetListUrl;
				result.Properties["Title"] = this.Entity.Title;
				result.Properties["Description"] = this.Entity.Description;
				result.Properties["TriggerType"] = this.Entity.Type.ToString();
			}

			return result;
		}
	}
}
