/*
 * Runs triggered actions against a SharePoint list and leaves the choice of what to run to
 * subclasses. RunExecutionsAsync opens the execute client context and exposes it through
 * ExecuteClientContext for the run, asks the subclass for the triggering list id, then loads that
 * list's fields and builds a placeholder provider from them using the subclass's accelerator type.
 * It then opens a second, principal client context, packs both contexts with tenant, web URL and
 * solution id into an ExecutionContext, and hands everything to CreateActionsExecutorAndRunAsync,
 * whose result becomes the run's result. GetListFieldsUsedInAtions helps subclasses find which
 * list fields the actions' expressions refer to.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.Expressions;
using zenririx.SPNotifications.Common.Expressions.PlaceHolders;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;

namespace zenririx.SPNotifications.Common.TriggeringActions
{
    public abstract class GenericActionExecutingConfigRunner<TActionExecutingConfigurations> where TActionExecutingConfigurations : TriggeringActionExecutingConfigurationsBase
    {
	    public GenericActionExecutingConfigRunner(ActionExecutingConfigRunnerConfiguration configuration)
	    {
		    SetRetrievableConfiguration(configuration.RetrievableConfiguration);
		    Logger = configuration.Logger;
		    ColumnDataRetriversProvider = configuration.ColumnDataRetriversProvider;        
	    }
	    
	    private IRetrievableConfiguration _retrievableConfiguration;
	    private ILogger _logger;
	    private ClientContext _clientContext;
		private ColumnDataRetriversProvider _columnDataRetriversProvider;

		private IRetrievableConfiguration GetRetrievableConfiguration()
	    {
		    return _retrievableConfiguration;
	    }
        
	    private void SetRetrievableConfiguration(IRetrievableConfiguration value)
	    {
		    _retrievableConfiguration = value;
	    }
        
	    protected ILogger Logger
	    {
		    get => _logger;
		    set => _logger = value;
	    }
        
	    /// <summary>
	    /// Valid only inside RunExecutionsAsync: it is set when the execute context opens and reset
	    /// to null after that context is disposed, so reads outside a run give null.
	    /// </summary>
	    protected ClientContext ExecuteClientContext => _clientContext;
        
	    private void SetClientContext(ClientContext value)
	    {
		    _clientContext = value;
	    }

	    public ColumnDataRetriversProvider ColumnDataRetriversProvider
	    {
		    get => _columnDataRetriversProvider;
		    set => _columnDataRetriversProvider = value;
	    }


	    public virtual async Task<bool> RunExecutionsAsync()
        {
            var returnValue = true;

            // The principal context opened below is nested inside this block, so both contexts
            // stay open for the whole action run and are disposed in reverse order.
            using (var clientContext = GetExecuteClientContext())
            {
                SetClientContext(clientContext);

                var triggerListId = await GetTriggeringActionListIdAsync(clientContext);
                var dataProvider = new ListDataProvider(triggerListId, clientContext);
                var fields = dataProvider.LoadListFields();
                var fieldsManager = new FieldsManager();
                fieldsManager.PrepareFields(fields);

                // Placeholders are keyed by field internal name; ToDictionary throws if two loaded
                // fields share an internal name.
                var phProvider = new NotificationsPlaceHoldersContextsProvider(new FieldsPlaceHoldersFactory(fields.ToDictionary(f => f.InternalName, FieldsInfoProvider.CreateFromSPField)), AcceleratorsToUseIn);

                using (var clientContext2 = GetPrincipalClientContext())
                {
	                var executionContext = new ExecutionContext
	                {
		                TenantId = GetRetrievableConfiguration().TenantId,
		                ClientContext = clientContext,
		                AppPrincialContext = clientContext2,
		                WebUrl = clientContext.Url,
		                SolutionId = GetRetrievableConfiguration().SolutionId,
		                ExternalDataProvider = new ActionExecutionExternalDataProvider()
	                };
	                var success = await CreateActionsExecutorAndRunAsync(phProvider, executionContext, fields);
	                
	                // Any false from the subclass makes the whole run return false; otherwise the
	                // run returns true.
	                if (!success)
                        returnValue = false;
                }
            }

            // Runs after both contexts are disposed; an exception thrown inside the using blocks
            // skips this reset.
            SetClientContext(null);

            return returnValue;
        }

        protected abstract ExpressionAcceleratorType AcceleratorsToUseIn { get; }
        /// <summary>
        /// Receives the execute context as executionContext.ClientContext and the principal one as
        /// AppPrincialContext, along with the fields already loaded for the triggering list.
        /// </summary>
        protected abstract Task<bool> CreateActionsExecutorAndRunAsync(PlaceHoldersContextsProvider placeholdersProvider, ExecutionContext executionContext, List<Field> listFields);
        /// <summary>
        /// Called with the execute context before any fields are loaded; the returned id selects
        /// the list whose fields feed the placeholders and the action run.
        /// </summary>
        protected abstract Task<Guid> GetTriggeringActionListIdAsync(ClientContext clientContext);
        

        /// <summary>
        /// Returns the distinct keys of the field placeholders used by any expression in the action
        /// tree, or null when loading them against the given fields reports an error. The tree is
        /// flattened, each non-empty expression code is registered with the loader, and all are
        /// then loaded at once, so two actions that reference the same field yield a single key.
        /// </summary>
        protected string[] GetListFieldsUsedInAtions(List<BaseActionData> actionsTree, List<Field> fields)
        {
	        var loader = new FieldPlaceHolderLoader();
            
            ActionTypesProvider.ConvertActionsTreeToList(actionsTree, false)
                .SelectMany(a => a.GetExpressionModels())
                .Where(e => !string.IsNullOrEmpty(e.Code))
                .Select(e => e.Code)
                .ToList()
                .ForEach(fieldNames =>
                {
                    loader.PrepareFieldPlaceHolders(fieldNames);
                });

            var placeHolders = loader.LoadFieldPlaceHolders(fields, out bool errorFound);
            if (errorFound)
                return null;

            var returnValue = placeHolders
	            .Select(f => f.Key)
	            .Distinct()
	            .ToArray();

            return returnValue;
        }

        /// <summary>
        /// Differs from GetPrincipalClientContext only in the flag passed to ClientContextProvider,
        /// true here and false there; the caller owns and disposes the returned context.
        /// </summary>
        private ClientContext GetExecuteClientContext()
        {
            var clientContextProvider = new ClientContextProvider(GetRetrievableConfiguration(), true);
            var clientContext = clientContextProvider.GetContext();
            return clientContext;
        }

        private ClientContext GetPrincipalClientContext()
        {
            var clientContextProvider = new ClientContextProvider(GetRetrievableConfiguration(), false);
            var clientContext = clientContextProvider.GetContext();
            return clientContext;
        }
    }
}
