/*
 * Builds the file name for a triggering action's exported history and writes history records to a
 * text stream as indented plain text. The caller passes an open StreamWriter to WriteHistoryLog
 * once for each record. That method writes the record's header lines, then each item's lines, and
 * hands each item's action list to a recursive writer that indents nested actions further at every
 * level. Each record ends with a blank line that separates it from the next.
 */
using zenririx.Common.ServiceData.BA.TriggeringActions;
using zenririx.Common.ServiceData.TriggeringActions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;

namespace zenririx.SPNotifications.API.HistoryLogs
{
    internal class HistoryLogsFileWriter
    {
        public static string GetExportHistoryFileName(TriggeringActionBase action)
        {
            // Keeps the segment after the last slash of the list URL, so '/sites/a/Lists/Tasks'
            // gives 'Tasks'. When there is no slash, LastIndexOf returns -1, the start index
            // becomes 0, and the whole URL is kept.
            string actionTargetList = action.TargetListUrl.Substring(action.TargetListUrl.LastIndexOf("/") + 1);
            string invalid = new string(Path.GetInvalidFileNameChars());
            // Builds a regex character class from every character the file system forbids in file
            // names, escaped so the set is read literally. Each such character in the list name or
            // the action title becomes an underscore.
            Regex re = new Regex(string.Format("[{0}]", Regex.Escape(invalid)));
            return re.Replace($"{actionTargetList}_{action.Title}_History.txt", "_");
        }

        public static void WriteHistoryLog(StreamWriter writer, TriggeringActionHistoryModel history)
        {
            writer.WriteLine(history.Message);
            writer.WriteLine(history.AdditionalInfo);

            if (!string.IsNullOrEmpty(history.DetailsInfo))
            {
                writer.WriteLine(history.DetailsInfo);
            }

            foreach (var itemHistory in history.ItemsHistory)
            {
                // For ActionsList histories the items get no header of their own and their actions
                // are indented by one tab. For any other type, each item's message, ID and
                // additional info are written with one tab and its actions with two.
                var isTabIncreasedForActions = history.HistoryType != TriggeringActionHistoryType.ActionsList;
                var tabsForActions = isTabIncreasedForActions ? "\t\t" : "\t";

                if (isTabIncreasedForActions)
                {
                    writer.WriteLine("\t" + itemHistory.Message + " (ID: " + itemHistory.ItemId + ")");
                    writer.WriteLine("\t" + itemHistory.AdditionalInfo);
                }

                WriteActionHistoryLog(writer, itemHistory.ActionsHistory, tabsForActions);
            }

            writer.WriteLine();
        }

        private static void WriteActionHistoryLog(StreamWriter writer, List<TriggeringActionHistoryActionModel> historyActionModels, string tabulars)
        {
            foreach (var actionHistory in historyActionModels)
            {
                writer.WriteLine(tabulars + actionHistory.Message);
                writer.WriteLine(tabulars + actionHistory.AdditionalInfo);

                if (!string.IsNullOrEmpty(actionHistory.DetailsInfo))
                {
                    writer.WriteLine(tabulars + actionHistory.DetailsInfo);
                }

                if (actionHistory.Actions.Count > 0)
                {
                    // Child actions go two tabs deeper than their parent, so an action nested
                    // under a one-tab parent is written with three tabs. The recursion stops at
                    // actions whose Actions list is empty.
                    WriteActionHistoryLog(writer, actionHistory.Actions, tabulars + "\t\t");
                }
            }
        }
    }
}
