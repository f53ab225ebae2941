/*
 * Builds a file name for a triggering action's exported history and writes history entries as
 * tab-indented plain text to a StreamWriter that the caller supplies. WriteHistoryLog writes the
 * entry's own lines, then each item, then each item's action tree through the recursive
 * WriteActionHistoryLog, and ends with a blank line. Nothing here flushes or closes the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using zenririx.Common.ServiceData.BA.TriggeringActions;
using zenririx.Common.ServiceData.TriggeringActions;
using TriggeringActionHistoryModel = zenririx.Common.ServiceData.TriggeringActions.TriggeringActionHistoryModel;
using TriggeringActionHistoryItemModel = zenririx.Common.ServiceData.TriggeringActions.TriggeringActionHistoryItemModel;
using TriggeringActionBase = zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeringActionBase;
namespace zenririx.SPNotifications.API.HistoryLogs
{
    internal class HistoryLogsFileWriter
    {
        public static string GetExportHistoryFileName(TriggeringActionBase action)
        {
            // Keeps the text after the last slash of the list URL. With no slash, LastIndexOf
            // returns -1, so the whole URL is kept.
            var listName = action.TargetListUrl.Substring(action.TargetListUrl.LastIndexOf("/") + 1);
            var invalid = new string(Path.GetInvalidFileNameChars());
            // Every character that is invalid in a file name, including any in the title, becomes
            // an underscore. For example, list "Tasks" and title "A/B" give
            // "Tasks_A_B_History.txt".
            var regex = new Regex(String.Format("[{0}]", Regex.Escape(invalid)));
            var historyFileName = regex.Replace($"{listName}_{action.Title}_History.txt", "_");

            return historyFileName;
        }

        public static void WriteHistoryLog(StreamWriter writer, TriggeringActionHistoryModel history)
        {
            writer.WriteLine(history.Message);
            writer.WriteLine(history.AdditionalInfo);
            if (!string.IsNullOrEmpty(history.DetailsInfo))
            {
                writer.WriteLine(history.DetailsInfo);
            }

            foreach (TriggeringActionHistoryItemModel itemHistory in history.ItemsHistory)
            {
                // ItemsGroups history skips the per-item lines, so its actions sit one tab deep
                // instead of two.
                var printItemLog = history.HistoryType != TriggeringActionHistoryType.ItemsGroups;
                var tabulars = printItemLog ? "\t\t" : "\t";

                if (printItemLog)
                {
                    writer.WriteLine($"\t{itemHistory.Message} (ID: {itemHistory.ItemId})");
                    writer.WriteLine($"\t{itemHistory.AdditionalInfo}");
                }

                WriteActionHistoryLog(writer, itemHistory.ActionsHistory, tabulars);
            }

            writer.WriteLine();
        }

        private static void WriteActionHistoryLog(StreamWriter writer, List<TriggeringActionHistoryActionModel> historyActionModels, string tabulars)
        {
            foreach (var actionHistory in historyActionModels)
            {
                writer.WriteLine($"{tabulars}{actionHistory.Message}");
                writer.WriteLine($"{tabulars}{actionHistory.AdditionalInfo}");

                if (!string.IsNullOrEmpty(actionHistory.DetailsInfo))
                {
                    writer.WriteLine($"{tabulars}{actionHistory.DetailsInfo}");
                }

                if (actionHistory.Actions.Count > 0)
                {
                    // Each nesting level adds two tabs. Under an item, top-level actions start at
                    // two tabs and their children at four.
                    WriteActionHistoryLog(writer, actionHistory.Actions, $"{tabulars}\t\t");
                }
            }
        }
    }
}
