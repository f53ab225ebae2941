/*
 * Adds a subcontractor to an Ox project, or updates one with a matching name, using evaluated
 * expression results for a SharePoint list item. ExecuteActionAsync reads twelve placeholder
 * results into EvaluatedData. ValidateAllMandatoryFields then checks the four required values, and
 * AddSubcontractorAsync fetches the project, merges the subcontractor into its list and sends the
 * project back. EvaluatedData is the state these methods share, so it must be filled before either
 * of the later two runs. A non-success response from the fetch or from the update ends the action
 * with an exception whose message comes from ParseFailedResponse.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.Api;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.Api.Models;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Actions.External.Ox.AddOxProjectSubcontractor
{
    public class AddOxProjectSubcontractorAction : BaseAction
    {
        /// <summary>
        /// Set by ExecuteActionAsync and read by validation and the API step; it stays null until
        /// that first step has run.
        /// </summary>
        private EvaluatedActionData EvaluatedData { get; set; }

        protected AddOxProjectSubcontractorActionData ActionData { get; set; }


        public AddOxProjectSubcontractorAction(AddOxProjectSubcontractorActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            // Results are looked up by placeholder constant. A constant missing from the
            // dictionary makes the indexer throw KeyNotFoundException, while a null
            // EvaluationResult only gives a null string through the ?. operator.
            Dictionary<string, ExpressionEvaluationResult> formatResults = GetEvaluationResultModel(evaluationResults);

            // BEGIN - fillout the placeholders
            var apiKey = formatResults[Constants.ApiKeyPH].EvaluationResult?.ToString();
            var customerId = formatResults[Constants.CustomerIdPH].EvaluationResult?.ToString();
            var projectId = formatResults[Constants.ProjectIdPH].EvaluationResult?.ToString();
            var email = formatResults[Constants.EmailPH].EvaluationResult?.ToString();
            var name = formatResults[Constants.NamePH].EvaluationResult?.ToString();
            var phone = formatResults[Constants.PhonePH].EvaluationResult?.ToString();
            var crew = formatResults[Constants.CrewPH].EvaluationResult?.ToString();
            var address = formatResults[Constants.AddressPH].EvaluationResult?.ToString();
            var salutation = formatResults[Constants.SalutationPH].EvaluationResult?.ToString();
            var area = formatResults[Constants.AreaPH].EvaluationResult?.ToString();
            var contract = formatResults[Constants.ContractPH].EvaluationResult?.ToString();
            var contactPerson = formatResults[Constants.ContactPersonPH].EvaluationResult?.ToString();

            // store the evaluated values
            EvaluatedData = new EvaluatedActionData()
            {
                ApiKey = apiKey,
                CustomerId = customerId,
                ProjectId = projectId,
                Email = email,
                Name = name,
                Phone = phone,
                Crew = crew,
                Address = address,
                Area = area,
                Salutation = salutation,
                Contract = contract,
                ContactPerson = contactPerson
            };

            // check fields
            ValidateAllMandatoryFields();

            // do it
            await AddSubcontractorAsync();
        }

        /// <summary>
        /// Only ApiKey, CustomerId, ProjectId and Name are checked, in that order, so the first
        /// missing one decides the message; the other eight values may be unset.
        /// </summary>
        private void ValidateAllMandatoryFields()
        {
            if (!IsPropertySet(EvaluatedData.ApiKey))
            {
                throw new Exception(Constants.ApiKeyMissing);
            }

            if (!IsPropertySet(EvaluatedData.CustomerId))
            {
                throw new Exception(Constants.CustomerIdMissing);
            }

            if (!IsPropertySet(EvaluatedData.ProjectId))
            {
                throw new Exception(Constants.ProjectIdMissing);
            }

            if (!IsPropertySet(EvaluatedData.Name))
            {
                throw new Exception(Constants.NameMissing);
            }
        }

        /// <summary>
        /// Expects EvaluatedData to be filled and validated by ExecuteActionAsync first, and
        /// returns normally only when the update answers with a success status code.
        /// </summary>
        public async Task AddSubcontractorAsync()
        {
            var exec = new OxRestAPIExecutor(EvaluatedData.ApiKey);
            // The current project is loaded so that the update can send back its full
            // subcontractor list with one entry merged in.
            var projectResponse = await exec.GetProject(EvaluatedData.CustomerId,EvaluatedData.ProjectId);            
            
            if (projectResponse.IsSuccessStatusCode)
            {
                // Subcontractors from this parsed project is changed in place below and then
                // reused as-is in the update request.
                var project = JsonConvert.DeserializeObject<OxProject>(await projectResponse.Content.ReadAsStringAsync());

                bool subcontractorFound = false;
                foreach (OxProjectSubcontractor subcontractor in project.Subcontractors)
                {
                    // Names are compared ignoring case, so an input of "Acme" updates a stored
                    // "ACME". Entries without a name never match, and the break means only the
                    // first match is changed.
                    if(subcontractor.Name != null && subcontractor.Name.Equals(EvaluatedData.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // Only inputs that pass IsPropertySet overwrite a stored value; an unset
                        // Phone, for example, keeps the phone already on the entry.
                        subcontractor.Email = IsPropertySet(EvaluatedData.Email) ? EvaluatedData.Email : subcontractor.Email;
                        subcontractor.Phone = IsPropertySet(EvaluatedData.Phone) ? EvaluatedData.Phone : subcontractor.Phone;
                        subcontractor.Area = IsPropertySet(EvaluatedData.Area) ? EvaluatedData.Area : subcontractor.Area;
                        subcontractor.Address = IsPropertySet(EvaluatedData.Address) ? EvaluatedData.Address : subcontractor.Address;
                        subcontractor.Salutation = IsPropertySet(EvaluatedData.Salutation) ? EvaluatedData.Salutation : subcontractor.Salutation;
                        subcontractor.Contract = IsPropertySet(EvaluatedData.Contract) ? EvaluatedData.Contract : subcontractor.Contract;
                        subcontractor.Crew = IsPropertySet(EvaluatedData.Crew) ? EvaluatedData.Crew : subcontractor.Crew;
                        subcontractor.ContactPerson = IsPropertySet(EvaluatedData.ContactPerson) ? EvaluatedData.ContactPerson : subcontractor.ContactPerson;

                        subcontractorFound = true;

                        break;
                    }                    
                }

                if(subcontractorFound == false)
                {
                    // A new entry copies every input as it was evaluated, including optional
                    // values that are unset.
                    OxProjectSubcontractor subcontractor = new OxProjectSubcontractor()
                    {
                        Name = EvaluatedData.Name,
                        Email = EvaluatedData.Email,
                        Phone = EvaluatedData.Phone,
                        Area = EvaluatedData.Area,
                        Crew = EvaluatedData.Crew,
                        Address = EvaluatedData.Address,
                        Salutation = EvaluatedData.Salutation,
                        Contract = EvaluatedData.Contract,
                        ContactPerson = EvaluatedData.ContactPerson,

                    };

                    project.Subcontractors.Add(subcontractor);
                }

                // The request carries only the id, the fetched services and the merged
                // subcontractors; Name and Users are not set on it.
                OxProject projectRequest = new OxProject()
                {
                    ProjectId = EvaluatedData.ProjectId,
                    Services = project.Services,
                    Subcontractors = project.Subcontractors

                };

                try
                {
                    var request = await exec.UpdateProject(EvaluatedData.CustomerId, EvaluatedData.ProjectId, projectRequest);
                    
                    if (!request.IsSuccessStatusCode)
                    {
                        var responseContent = await request.Content.ReadAsStringAsync();
                        // The error body is passed to ParseFailedResponse, and its result becomes
                        // the exception message.
                        throw new Exception(exec.ParseFailedResponse(responseContent));
                    }                
                    else
                    {
                        return;
                    }                
                }
                catch (TaskCanceledException)
                {
                    // A cancellation is rethrown with its original stack trace.
                    throw;
                }
            }
            else
            {
                // When the fetch fails, no update is attempted; the error body becomes the
                // exception message in the same way as for a failed update.
                var responseContent = await projectResponse.Content.ReadAsStringAsync();

                throw new Exception(exec.ParseFailedResponse(responseContent));
            }
        }

        /// <summary>
        /// Holds the evaluated values, whereas ActionData holds the raw strings that were wrapped
        /// as ExpressionModels.
        /// </summary>
        private sealed class EvaluatedActionData
        {
            public string ApiKey { get; set; }

            public string CustomerId { get; set; }

            public string ProjectId { get; set; }

            public string Email { get; set; }

            public string Name { get; set; }

            public string Phone { get; set; }

            public string Crew { get; set; }

            public string Salutation { get; set; }

            public string Contract { get; set; }

            public string Area { get; set; }

            public string Address { get; set; }

            public string ContactPerson { get; set; }
        }
    }
}
