/*
 * Turns stored ActionInfo entries into action data and flattens the result. BuildActionsTree
 * deserializes the top-level entries in Order. ConvertActionsTreeToList walks the nested branches
 * of conditions, scopes and foreach loops into one flat list. GetDifferentActionTypesInUse chains
 * the two to report each action type that appears anywhere, disabled ones included.
 */
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.Condition;
using zenririx.SPApps.Common.ServerActions.Actions.LoopForeach;
using zenririx.SPApps.Common.ServerActions.Json;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions
{
	public class ActionTypesProvider
	{
		public static List<BaseActionData> BuildActionsTree(IEnumerable<ActionInfo> actionsConfiguration)
		{
			List<BaseActionData> actionsTree = new List<BaseActionData>();

			// Null or empty input yields an empty list rather than an exception.
			if (actionsConfiguration == null || actionsConfiguration.Any() == false)
			{
				return actionsTree;
			}

			// Only root entries are taken, sorted by Order; entries with a parent id are left out
			// of this result.
			List<ActionInfo> actions = actionsConfiguration.Where(action => action.ParentActionId == null).OrderBy(action => action.Order).ToList();
			for (int i = 0; i < actions.Count; i++)
			{
				BaseActionData childActionData = ActionSerializer.Deserialize(actions[i].ActionConfigurationInfo);

				actionsTree.Add(childActionData);
			}

			return actionsTree;
		}

		public static List<BaseActionData> ConvertActionsTreeToList(List<BaseActionData> actions, bool includeDisabled)
		{
			List<BaseActionData> actionList = new List<BaseActionData>();

			for (int i = 0; i < actions.Count; i++)
			{
				BaseActionData actionData = actions[i];
				// A disabled action is dropped together with its whole branch, since the recursion
				// below is never reached for it.
				if (includeDisabled == false && actionData.Disabled == true)
				{
					continue;
				}
				ActionTypes actionType = actionData.GetActionType();

				switch (actionType)
				{
					// Branch marker types are skipped at this level; the recursion below walks the
					// owning condition's or scope's branch lists directly.
					case ActionTypes.IF_YES://this should be contained in the Condition data
						continue;
					case ActionTypes.IF_NO://this should be contained in the Condition data
						continue;
					case ActionTypes.SCOPE_ACTIONS://this should be contained in the Scope data
						continue;
					case ActionTypes.SCOPE_IS_SUCCESSFUL://this should be contained in the Scope data
						continue;
					case ActionTypes.SCOPE_HAS_FAILED://this should be contained in the Scope data
						continue;

					// Control Structure:
					case ActionTypes.CONDITION:
						// Pre-order: the condition comes first, then every IfYes action, then
						// every IfNo action, so a condition with IfYes [A] and IfNo [B] flattens
						// to [condition, A, B].
						actionList.Add(actionData);
						ConditionActionData conditionActionData = actionData as ConditionActionData;
						actionList.AddRange(ConvertActionsTreeToList(conditionActionData.IfYes, includeDisabled));
						actionList.AddRange(ConvertActionsTreeToList(conditionActionData.IfNo, includeDisabled));
						break;
					case ActionTypes.SCOPE:
						actionList.Add(actionData);
						ScopeActionData scopeActionData = actionData as ScopeActionData;
						actionList.AddRange(ConvertActionsTreeToList(scopeActionData.Actions, includeDisabled));
						actionList.AddRange(ConvertActionsTreeToList(scopeActionData.IsSuccessful, includeDisabled));
						actionList.AddRange(ConvertActionsTreeToList(scopeActionData.HasFailed, includeDisabled));
						break;
					case ActionTypes.LOOP_FOREACH:
						actionList.Add(actionData);
						LoopForeachActionData loopForeachActionData = actionData as LoopForeachActionData;
						actionList.AddRange(ConvertActionsTreeToList(loopForeachActionData.Actions, includeDisabled));
						break;
					// Actions

					default:
						actionList.Add(actions[i]);
						break;
				}
			}

			return actionList;
		}

		public static IEnumerable<ActionTypes> GetDifferentActionTypesInUse(IEnumerable<ActionInfo> actionsConfiguration)
		{
			return ConvertActionsTreeToList(BuildActionsTree(actionsConfiguration), true).Select(a => a.GetActionType()).Distinct();
		}
	}
}
