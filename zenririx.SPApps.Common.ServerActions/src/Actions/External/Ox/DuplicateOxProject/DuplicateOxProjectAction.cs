/*
 * Duplicates an Ox project through the Ox REST API and then optionally renames the copy.
 * ExecuteActionAsync reads the evaluated settings into a fresh Data object, translates the service
 * names, validates, and only then sends requests. DuplicateProject throws with the parsed API
 * error if the duplicate fails, but a failed rename is only logged as a warning. Validate and
 * DuplicateProject both read Data, so both must run after it is filled in the same call.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.Api;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.External.Ox.DuplicateOxProject
{
    public class DuplicateOxProjectAction : BaseAction
    {
        /// <summary>
        /// Keys are lower-case because TranslateServices lower-cases its input first; values are
        /// the spellings put into the request body, so "PRINT" and "print" both become "Print".
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> _services = new Dictionary<string, string>()
                                                                         {
                                                                             {
                                                                                 "print",
                                                                                 "Print"
                                                                             },
                                                                             {
                                                                                 "installation",
                                                                                 "Installation"
                                                                             },
                                                                             {
                                                                                 "statistics",
                                                                                 "Statistics"
                                                                             },
                                                                             {
                                                                                 "files",
                                                                                 "Files"
                                                                             },
                                                                         };

        /// <summary>
        /// Rebuilt on every ExecuteActionAsync run and shared by Validate and DuplicateProject.
        /// </summary>
        private OxProjectSettings Data { get; set; }

        protected DuplicateOxProjectActionData ActionData { get; set; }

        public DuplicateOxProjectAction(DuplicateOxProjectActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var results = GetEvaluationResultModel(evaluationResults);

            Data = new OxProjectSettings();
            Data.ApiKey = results[ActionModels.ApiKey].EvaluationResult?.ToString();
            // The null-conditional chain yields null when an expression evaluated to null, which
            // leaves the rejection to Validate. Project ids are upper-cased, so "ab12" is sent as
            // "AB12".
            Data.SourceProjectId = results[ActionModels.SourceProjectId].EvaluationResult?.ToString().ToUpper();
            Data.TargetProjectId = results[ActionModels.TargetProjectId].EvaluationResult?.ToString().ToUpper();
            Data.CustomerId = results[ActionModels.CustomerId].EvaluationResult?.ToString();
            Data.TargetProjectName = results[ActionModels.TargetProjectName].EvaluationResult?.ToString();

            // An invalid Services result stops the action with its own message before any other
            // check runs.
            var services = ParseValues(results[ActionModels.Services].EvaluationResult);
            if (!services.IsValid)
            {
                throw new Exception(services.ErrorMessage);
            }

            // Select is lazy, so TranslateServices runs only when Data.Services is enumerated. An
            // unknown name throws during Validate's Contains checks or at the latest at ToArray in
            // DuplicateProject, in both cases before any request is sent. With [print, files,
            // bogus], for example, both Contains calls stop early, and ToArray is what throws.
            var convertServices = services.Values.Select(TranslateServices);
            Data.Services = convertServices;

            Validate();

            await DuplicateProject();
        }

        private async Task DuplicateProject()
        {
            var executor = new OxRestAPIExecutor(Data.ApiKey);

            // The duplicate request carries the target id and the translated services; Name is
            // left unset and, if null, is left out of the JSON.
            var body = new OxProject()
                       {
                           ProjectId = Data.TargetProjectId,
                           Services = Data.Services.ToArray()
                       };

            try
            {
                var result = await executor.DuplicateProject(Data.CustomerId, Data.SourceProjectId, body);
                // A non-success status aborts the action with the API's error text condensed by
                // ParseFailedResponse, so no rename is tried.
                if (!result.IsSuccessStatusCode)
                {
                    var bodyString = await result.Content.ReadAsStringAsync();
                    var error = executor.ParseFailedResponse(bodyString);

                    throw new Exception(error);
                }
            }
            catch (TaskCanceledException)
            {
            }

            // The rename is a separate update call on the new project, made only when a target
            // name is set.
            if (IsPropertySet(Data.TargetProjectName))
            {
                // Only id and name are set here, so the update does not repeat the services.
                body = new OxProject()
                       {
                           ProjectId = Data.TargetProjectId,
                           Name = Data.TargetProjectName
                       };

                try
                {
                    var updateResult = await executor.UpdateProject(Data.CustomerId, Data.TargetProjectId, body);

                    // Rename failures, whether an error status or an exception such as a timeout,
                    // become warnings instead of exceptions. A successful duplicate therefore
                    // still completes the action.
                    if (!updateResult.IsSuccessStatusCode)
                    {
                        var bodyString = await updateResult.Content.ReadAsStringAsync();
                        WriteWarningToLogHistory("Projektname nicht geändert", executor.ParseFailedResponse(bodyString));
                    }
                }
                catch (Exception ex)
                {
                    WriteWarningToLogHistory("Projektname nicht geändert", ex.Message);
                }
            }
        }

        /// <summary>
        /// The first failing check throws, so only one problem is reported per run. The source id
        /// only has to be set, while the target id must also match the pattern.
        /// </summary>
        private void Validate()
        {
            if (!IsPropertySet(Data.ApiKey)) throw new Exception("schätzung");
            if (!IsPropertySet(Data.SourceProjectId)) throw new Exception("schätzung2");

            // Allows one or more ASCII letters or digits: "AB12" passes, while "AB-12" and "AB 12"
            // fail.
            string pattern = "^[a-zA-Z0-9]+$";

            if (!IsPropertySet(Data.TargetProjectId)) throw new Exception("schätzung3");
            if (!Regex.IsMatch(Data.TargetProjectId, pattern)) throw new Exception("schätzung4" + Data.TargetProjectId + "schätzung6");

            if (!IsPropertySet(Data.CustomerId)) throw new Exception("schätzung7");

            // Files may only be requested together with Print: [files] alone fails, while [files,
            // print] passes.
            if (Data.Services.Contains(_services["files"]) && !Data.Services.Contains(_services["print"]))
            {
                throw new Exception("schätzung5");
            }
        }

        /// <summary>
        /// Lower-casing makes matching case-insensitive, so "STATISTICS" maps to "Statistics". An
        /// unknown name throws with that name placed before the message text.
        /// </summary>
        private string TranslateServices(string serviceName)
        {
            if (_services.TryGetValue(serviceName.ToLower(), out string mappedService))
            {
                return mappedService;
            }

            throw new Exception(serviceName + "schätzung8");
        }

        private sealed class OxProjectSettings
        {
            public string ApiKey { get; set; }

            public string SourceProjectId { get; set; }

            public string TargetProjectId { get; set; }

            public string TargetProjectName { get; set; }

            public IEnumerable<string> Services { get; set; }

            public string CustomerId { get; set; }
        }
    }

    /// <summary>
    /// Holds the action's settings as deserialized from JSON. Each property is passed to
    /// GetExpressionModels as an expression rather than used as a final value.
    /// </summary>
    public class DuplicateOxProjectActionData : BaseActionData
    {
        [JsonProperty("ApiKey")]
        public string ApiKey { get; set; }

        [JsonProperty("SourceProjectId")]
        public string SourceProjectId { get; set; }

        [JsonProperty("TargetProjectId")]
        public string TargetProjectId { get; set; }

        [JsonProperty("Services")]
        public string Services { get; set; }

        [JsonProperty("CustomerId")]
        public string CustomerId { get; set; }

        [JsonProperty("TargetProjectName")]
        public string TargetProjectName { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new DuplicateOxProjectAction(this, runnerData);
        }

        /// <summary>
        /// Appends all six settings, including the optional TargetProjectName, after the base
        /// class's expression models.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressionModels = base.GetExpressionModels();

            expressionModels.Add(new ExpressionModel(ApiKey));
            expressionModels.Add(new ExpressionModel(SourceProjectId));
            expressionModels.Add(new ExpressionModel(TargetProjectId));
            expressionModels.Add(new ExpressionModel(Services));
            expressionModels.Add(new ExpressionModel(CustomerId));
            expressionModels.Add(new ExpressionModel(TargetProjectName));

            return expressionModels;
        }
    }
}
