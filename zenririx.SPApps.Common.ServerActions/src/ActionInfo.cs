/*
 * Holds one stored action entry: its id, an optional parent id, a sort order and the configuration
 * text that ActionTypesProvider deserializes into action data.
 */
namespace zenririx.SPApps.Common.ServerActions
{
	public class ActionInfo
	{
		int _id;
		/// <summary>
		/// Null marks a top-level entry, and BuildActionsTree deserializes only those, sorted by
		/// Order.
		/// </summary>
		int? _parentActionId;
		int _order;
		string _actionConfigurationInfo;

		public ActionInfo(int id,
		string actionInfo,
		int? parentActionId,
		int order)
		{
			Id = id;
			ActionConfigurationInfo = actionInfo;
			ParentActionId = parentActionId;
			Order = order;
		}

		public int Id
		{
			get
			{
				return _id;
			}

			set
			{
				_id = value;
			}
		}

		public int? ParentActionId
		{
			get
			{
				return _parentActionId;
			}

			set
			{
				_parentActionId = value;
			}
		}

		public int Order
		{
			get
			{
				return _order;
			}

			set
			{
				_order = value;
			}
		}

		public string ActionConfigurationInfo
		{
			get
			{
				return _actionConfigurationInfo;
			}

			set
			{
				_actionConfigurationInfo = value;
			}
		}
	}
}
