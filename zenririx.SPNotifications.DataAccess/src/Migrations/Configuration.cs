/*
 * Configures Entity Framework migrations for NotificationsContext. Automatic migrations are always
 * on, and whether they may drop data depends on an app setting. Seed runs after each update. It
 * upserts the aggregation functions and then runs embedded SQL scripts against the database. A
 * script failure is logged to telemetry and not rethrown, so the update itself still succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.IO;
using System.Reflection;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;

namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Configuration;

    internal sealed class Configuration : DbMigrationsConfiguration<NotificationsContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            // Only the text "true", in any letter case, allows data loss. A missing setting reads
            // as null, compares unequal, and keeps data loss disallowed.
            AutomaticMigrationDataLossAllowed = string.Equals("true",
                ConfigurationManager.AppSettings["azure:AutomaticMigrationDataLossAllowed"],
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Because Seed runs again after every update, each step here has to tolerate repeated
        /// runs.
        /// </summary>
        protected override void Seed(NotificationsContext context)
        {
            // This runs outside the try block, so a failing script below does not undo the upsert.
            // Entity Framework saves the context after Seed returns.
            AddAggregationFunctions(context);
            
            TelemetryInfo strackTelemetryInfo = new TelemetryInfo();
            try
            {
                //quartz
                Assembly assembly = this.GetType().Assembly;
                // FullName looks like "Name, Version=…, Culture=…", and the text before the first
                // comma is the simple name. For an assembly named A.B, the script path becomes
                // "A.B.SQLScripts.quartz.sql".
                string assemblyName = assembly.FullName.Split(',')[0];
                string sqlScriptFolderPath = "SQLScripts";
                // Scripts run in list order, and every one runs on each Seed.
                List<string> filesToExecute = new List<string>();
                filesToExecute.Add("quartz.sql");

                for (int i = 0; i < filesToExecute.Count; i++)
                {
                    string resourcePath = string.Format("{0}.{1}.{2}", assemblyName, sqlScriptFolderPath, filesToExecute[i]);
                    // The index suffix gives each script its own property key, such as
                    // ResourcePath0.
                    strackTelemetryInfo.Properties["ResourcePath" + i] = resourcePath;

                    // If no resource has this name, the stream is null and the reader's
                    // constructor throws. The catch below then logs it.
                    using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            string sqlScript = sr.ReadToEnd();
                            // The whole script text runs as one command on the context's database.
                            context.Database.ExecuteSqlCommand(sqlScript);
                        }
                    }
                }

                // The success event is recorded only after every script has run.
                TelemetryLogger.TrackEvent(nameof(Configuration) + "." + nameof(Seed), strackTelemetryInfo);
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so scripts after a failing one are skipped.
                TelemetryLogger.TrackException(ex, strackTelemetryInfo);
            }
        }

        /// <summary>
        /// AddOrUpdate matches rows by DisplayName. A row whose name matches is updated, and any
        /// other row is inserted. Changing a DisplayName here therefore adds a new row instead of
        /// renaming the old one.
        /// </summary>
        private static void AddAggregationFunctions(NotificationsContext context)
        {
            context.AggregationFunctions.AddOrUpdate(
                ft => ft.DisplayName,
                new AggregationFunction()
                {
                    DisplayName = "∑ Total – sum of all values of a column in the sub items or documents",
                    Order = 1,
                    SystemName = "Total",
                    OnlyForNumberCalculations = true
                },
                new AggregationFunction()
                {
                    DisplayName = "# Count – number of sub items or documents",
                    Order = 2,
                    SystemName = "Count",
                    OnlyForNumberCalculations = false
                },
                new AggregationFunction()
                {
                    DisplayName = "< Min - lowest value of a column in the sub items or documents",
                    Order = 3,
                    SystemName = "Min",
                    OnlyForNumberCalculations = false
                },
                new AggregationFunction()
                {
                    DisplayName = "> Max - highest value of a column in the sub items or documents",
                    Order = 4,
                    SystemName = "Max",
                    OnlyForNumberCalculations = false
                },
                new AggregationFunction()
                {
                    DisplayName = "~ Average – average value of a column in the sub items or documents",
                    Order = 5,
                    SystemName = "Average",
                    OnlyForNumberCalculations = true
                });
        }
    }
}
