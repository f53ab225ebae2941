/*
 * Adds a user to a remote Ox project, or updates that user if the email is already a member.
 * ExecuteActionAsync evaluates the configured expressions into a private MemberSettings snapshot
 * stored in Settings and checks the required values. AddMemberAsync then fetches the project,
 * edits its user list in memory and sends the whole list back in an update request. A missing
 * setting, a failed HTTP status or a new user without a name ends the run with an exception.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.Api;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.Api.Models;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;

namespace zenririx.SPApps.Common.ServerActions.Actions.External.Ox.AddOxProjectMember
{
    public class AddOxProjectMemberAction : BaseAction
    {
        public AddOxProjectMemberAction(AddOxProjectMemberActionData actionData,
            ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        /// <summary>
        /// Settings is shared state between ExecuteActionAsync and AddMemberAsync. It is null until
        /// ExecuteActionAsync has run, so AddMemberAsync must not be called first.
        /// </summary>
        private MemberSettings Settings { get; set; }

        protected AddOxProjectMemberActionData ActionData { get; set; }

        /// <summary>
        /// Copies the evaluated values into a settings snapshot, validates it, then reads, edits
        /// and writes back the remote project.
        /// </summary>
        protected override async Task ExecuteActionAsync(ListItem item,
            List<ExpressionEvaluationResult>? evaluationResults)
        {
            var results = GetEvaluationResultModel(evaluationResults);
            // Values are keyed by the names of the ActionData properties. A null EvaluationResult
            // gives a null string rather than an error.
            string Evaluated(string name) => results[name].EvaluationResult?.ToString();
            var apiKey = Evaluated(nameof(ActionData.ApiKey));
            var customerId = Evaluated(nameof(ActionData.CustomerId));
            var projectId = Evaluated(nameof(ActionData.ProjectId));
            var userEmail = Evaluated(nameof(ActionData.UserEmail));
            var userName = Evaluated(nameof(ActionData.UserName));
            var userPhone = Evaluated(nameof(ActionData.UserPhone));
            var userRole = Evaluated(nameof(ActionData.UserRole));

            Settings = new MemberSettings
            {
                ApiKey = apiKey,
                CustomerId = customerId,
                ProjectId = projectId,
                UserName = userName,
                UserEmail = userEmail,
                UserPhone = userPhone,
                UserRole = userRole
            };

            // Validation runs before any network call, so a missing required setting fails without
            // contacting the API. UserName, UserPhone and UserRole are optional at this point.
            ValidateSettings();

            await AddMemberAsync();
        }

        private void ValidateSettings()
        {
            // The checks run in a fixed order and the first unset value throws, so only one
            // missing setting is reported per run.
            if (!IsPropertySet(Settings.ApiKey))
            {
                throw new Exception("Please configure ApiKey");
            }
            
            if (!IsPropertySet(Settings.CustomerId))
            {
                throw new Exception("Please configure CustomerId");
            }
            
            if (!IsPropertySet(Settings.ProjectId))
            {
                throw new Exception("Please configure ProjectId");
            }
            
            if (!IsPropertySet(Settings.UserEmail))
            {
                throw new Exception("Please configure UserEmail");
            }
        }

        public async Task AddMemberAsync()
        {
            var executor = new OxRestAPIExecutor(Settings.ApiKey);
            var response = await executor.GetProject(Settings.CustomerId, Settings.ProjectId);
            // The body is read before the status check because it is needed both for the error
            // message and for deserializing the project.
            var responseContent = await response.Content.ReadAsStringAsync();
            OxProject? project = null;

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(executor.ParseFailedResponse(responseContent));
            }

            project = JsonConvert.DeserializeObject<OxProject>(responseContent);

            var userExists = false;
            foreach (var user in project.Users)
            {
                if (user.Email.Equals(Settings.UserEmail, StringComparison.OrdinalIgnoreCase))
                {
                    user.Name = IsPropertySet(Settings.UserName) ? Settings.UserName : user.Name;
                    user.Phone = IsPropertySet(Settings.UserPhone) ? Settings.UserPhone : user.Phone;
                    user.Role = IsPropertySet(Settings.UserRole) ? Settings.UserRole : user.Role;
                    userExists = true;
                    break;
                }
            }

            // A new member needs a name, but phone and role are copied as they are even when
            // unset.
            if (!userExists)
            {
                if (!IsPropertySet(Settings.UserName))
                {
                    throw new Exception("UserName is required to add new user");
                }
                
                var newUser = new OxProjectUser
                {
                    Name = Settings.UserName,
                    Email = Settings.UserEmail,
                    Phone = Settings.UserPhone,
                    Role = Settings.UserRole
                };
                project.Users.Add(newUser);
            }

            // Only ProjectId, Users and Services are set on the object sent back, and ProjectId is
            // taken from the settings rather than from the fetched body.
            var updatedProject = new OxProject
            {
                ProjectId = Settings.ProjectId,
                Users = project.Users,
                Services = project.Services
            };

            try
            {
                response = await executor.UpdateProject(Settings.CustomerId, Settings.ProjectId, updatedProject);
                // A failed update is reported the same way as a failed fetch, using the parsed
                // error body.
                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    throw new Exception(executor.ParseFailedResponse(errorContent));
                }
            }
            catch (TaskCanceledException)
            {
                throw;
            }
        }

        /// <summary>
        /// Plain holder for the evaluated strings of one run, private to the action.
        /// </summary>
        private sealed class MemberSettings
        {
            public string ApiKey { get; set; }

            public string CustomerId { get; set; }

            public string ProjectId { get; set; }

            public string UserName { get; set; }

            public string UserEmail { get; set; }

            public string UserPhone { get; set; }

            public string UserRole { get; set; }
        }
    }
}
