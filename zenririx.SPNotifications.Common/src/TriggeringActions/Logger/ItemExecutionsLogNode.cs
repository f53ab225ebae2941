/*
 * Node types for the per-item execution tree: an item node is the root, and action nodes nest
 * below it with a Parent link. Both build their Children list on first read, so callers can add to
 * it without a null check.
 */
using zenririx.SPNotifications.DataAccess.Entities.History;
using System.Collections.Generic;

namespace zenririx.SPNotifications.Common.TriggeringActions.Logger
{
	public class ItemActionExecutionLogNode
	{
		private List<ItemActionExecutionLogNode> _children;

		/// <summary>
		/// Null for an action placed directly under an item node; EndExecution follows this link to
		/// close a level.
		/// </summary>
		public ItemActionExecutionLogNode Parent { get; set; }

		public List<ItemActionExecutionLogNode> Children
		{
			get
			{
				if (_children == null)
				{
					_children = new List<ItemActionExecutionLogNode>();
				}
				return _children;
			}
		}

		public SingleActionExecutionLogModel Model { get; set; }
	}

	public class ItemExecutionsLogNode
	{
		private List<ItemActionExecutionLogNode> _children;

		public ExecutionPerItemLogModel Model { get; set; }
		public List<ItemActionExecutionLogNode> Children
		{
			get
			{
				if (_children == null)
				{
					_children = new List<ItemActionExecutionLogNode>();
				}
				return _children;
			}
		}
	}
}
