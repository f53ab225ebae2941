/*
 * JSON document model holding an optional error message plus per-item results, each with a tree of
 * action executions carrying status, message and start and end times. Serialize and Deserialize
 * round-trip it through Json.NET with null values left out, so an unset ErrorMessage is absent
 * from the text and stays null after reading. The list properties create an empty list on first
 * read, so callers can add entries without null checks.
 */
using Newtonsoft.Json;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.SPApps.Common.ServerActions;
using System;
using System.Collections.Generic;
using System.Collections;

namespace zenririx.SPNotifications.DataAccess.Entities.History
{    
    public class HistoryLogJsonDataModel 
    {
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Lazily created: reading Items on a fresh model allocates and keeps an empty list.
        /// Assigning null clears it, so the next read makes a new one.
        /// </summary>
        public List<ExecutionPerItemLogModel> Items { get => _items ?? (_items = new List<ExecutionPerItemLogModel>()); set => _items = value; }

        private List<ExecutionPerItemLogModel> _items;

        public string Serialize()
        {
            // Because the lazy getters never return null, Items and every Actions list are written
            // as empty arrays rather than being dropped by the null-ignoring setting.
            return JsonConvert.SerializeObject(this, GetJsonSerializerSettings());
        }

        public static HistoryLogJsonDataModel Deserialize(string json)
        {
            HistoryLogJsonDataModel model = null;

            // Null or empty text yields a new empty model instead of null, so callers can read
            // stored data that was never written.
            if (string.IsNullOrEmpty(json))
            {
                model = new HistoryLogJsonDataModel();
            }
            else
            {
                model = JsonConvert.DeserializeObject<HistoryLogJsonDataModel>(json, GetJsonSerializerSettings());
            }

            return model;
        }

        private static JsonSerializerSettings GetJsonSerializerSettings()
        {
            return new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        }
    }

    public class SingleActionExecutionLogModel : ISingleActionExecutionLog
    {
        public string Action { get; set; }
        public LogType Status { get; set; }
        public string Message { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public List<SingleActionExecutionLogModel> Actions { get => _childExecution ?? (_childExecution = new List<SingleActionExecutionLogModel>()); set => _childExecution = value; }

        private List<SingleActionExecutionLogModel> _childExecution;
        /// <summary>
        /// The non-generic IList view hands out the same list as Actions, creating it first if it
        /// does not exist yet.
        /// </summary>
        IList ISingleActionExecutionLog.Actions => Actions;
    }

    public class ExecutionPerItemLogModel
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public List<SingleActionExecutionLogModel> Actions { get => _childExecution ?? (_childExecution = new List<SingleActionExecutionLogModel>()); set => _childExecution = value; }

        private List<SingleActionExecutionLogModel> _childExecution;
    }
}
