/*
 * Holds a three-level run history: a TriggeringActionHistoryModel holds per-item records, each
 * item holds action records, and each action record can nest child actions. All three extend
 * LogModel and share its fields. Every list property creates an empty list on first read, so
 * callers can add to or enumerate it without a null check.
 */
using System.Collections.Generic;

namespace zenririx.Common.ServiceData.TriggeringActions
{
    using zenririx.Common.ServiceData.BA.TriggeringActions;
    using zenririx.Common.ServiceData.Diagnostics;

    public class TriggeringActionHistoryActionModel : LogModel
    {
        public string DetailsInfo { get; set; }
        public double? ExecutionTime { get; set; }
        /// <summary>
        /// Child actions of this action, which form a tree of any depth.
        /// </summary>
        public List<TriggeringActionHistoryActionModel> Actions
        {
            get
            {
                // The list is built on the first get and kept in the field, so later reads return
                // the same instance.
                if (_Actions == null) _Actions = new List<TriggeringActionHistoryActionModel>();
                return _Actions;
            }
            set
            {
                // Null may be assigned; the next get then replaces it with a new empty list.
                _Actions = value;
            }
        }
        private List<TriggeringActionHistoryActionModel> _Actions;
    }

    public class TriggeringActionHistoryItemModel : LogModel
    {
        public string ItemId { get; set; }
        public List<TriggeringActionHistoryActionModel> ActionsHistory
        {
            get
            {
                if (_ActionsHistory == null) _ActionsHistory = new List<TriggeringActionHistoryActionModel>();
                return _ActionsHistory;
            }
            set
            {
                _ActionsHistory = value;
            }
        }
        private List<TriggeringActionHistoryActionModel> _ActionsHistory;
    }

    public class TriggeringActionHistoryModel : LogModel
    {
        public string DetailsInfo { get; set; }
        public TriggeringActionHistoryType HistoryType { get; set; }
        public List<TriggeringActionHistoryItemModel> ItemsHistory
        {
            get
            {
                if (_ItemsHistory == null) _ItemsHistory = new List<TriggeringActionHistoryItemModel>();
                return _ItemsHistory;
            }
            set
            {
                _ItemsHistory = value;
            }
        }
        private List<TriggeringActionHistoryItemModel> _ItemsHistory;
    }
}
