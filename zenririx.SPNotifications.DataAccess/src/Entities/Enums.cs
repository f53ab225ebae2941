namespace zenririx.SPNotifications.DataAccess.Entities
{
    /// <summary>
    /// The hundreds digit groups operations (1 delete, 2 soft delete, 3 init, 4 recalculate or run)
    /// and the last digits name the target; disable values take 271 to 274. Values are likely
    /// stored, so never renumber them.
    /// </summary>
    public enum ActionType
    {
        DeleteAggregation = 110,
        DeleteMetadata = 120,
        DeleteCalculatedExpression = 130,
        DeleteTriggeredAction = 140,

        SoftDeleteAggregation = 210,
        SoftDeleteMetadata = 220,
        SoftDeleteCalculatedExpression = 230,
        SoftDeleteTriggeredAction = 240,

        DisableAggregation = 271,
        DisableMetadata = 272,
        DisableCalculatedExpression = 273,
        DisableTriggeredAction = 274,

        InitAggregation = 310,
        InitMetadata = 320,
        InitCalculatedExpression = 330,
        InitTriggeredAction = 340,

        RecalculateAggregation = 410,
        RecalculateMetadataSource = 420,
        RecalculateMetadataTarget = 421,
        RecalculateCalculatedExpression = 430,

        RunTriggeredAction = 440,
        RunTA = RunTriggeredAction,

        // Webhook definitions: 004's init actions store them under the first name; 008's definition
        // handlers pick them by the second and queue the recalculation the ActionsWebJob runs.
        Aggregation = RecalculateAggregation,
        RecalculateAggregationDefinitionHandling = RecalculateAggregation,
        MetadataRecalculateSource = RecalculateMetadataSource,
        RecalculateMetadataInheritanceSourceDefinitionHandling = RecalculateMetadataSource,
        MetadataRecalculateTarget = RecalculateMetadataTarget,
        RecalculateMetadataInheritanceTargetDefinitionHandling = RecalculateMetadataTarget,
        Expression = RecalculateCalculatedExpression,
        RecalculateCalculatedExpressionDefinitionHandling = RecalculateCalculatedExpression,
        WebHookActionTriggeredAction = RunTriggeredAction,
        RunTriggeredActionsDefinitionHandling = RunTriggeredAction,

        // 008's message providers: the init and the three delete kinds (DeleteMethodType's order) of each
        // configuration, as 004's ActionFactory runs them.
        CreateAggregation = InitAggregation,
        RollbackAggregation = DeleteAggregation,
        DeleteAggregationWithAcquiredLock = SoftDeleteAggregation,
        DeleteAggregationWithoutLock = DisableAggregation,
        InvokeMetadataDeployment = InitMetadata,
        UserDeleteMetadata = DeleteMetadata,
        UserDeleteMetadataAndUninstall = SoftDeleteMetadata,
        DeleteMetaditaAndUninstallByForce = DisableMetadata,
        InvokeCalculatedExpressionDeployment = InitCalculatedExpression,
        UserDeleteExpressions = DeleteCalculatedExpression,
        UserDeleteExpressionsAndUninstall = SoftDeleteCalculatedExpression,
        DeleteExpressionsAndUninstallByForce = DisableCalculatedExpression,
        StartRunTriggeredAction = InitTriggeredAction,
        RollbackTriggeredAction = DeleteTriggeredAction,
        DeleteTriggeredActionWithAcquiredLock = SoftDeleteTriggeredAction,
        DeleteTriggeredActionWithoutLock = DisableTriggeredAction,

        // 004's BaseDeleteTriggeredAction: the webhook definition kinds of a triggered action. Its
        // InitTriggeredAction stores the run's; the trigger kinds no file here stores get new values.
        TriggeredAction = RunTriggeredAction,
        MetadataTrigger = 441,
        HttpGetTrigger = 442,
        HttpPostTrigger = 443,
        ValidateFormsTrigger = 444,
        CreateMessageReportTrigger = 445,
        UpdateMessageReportTrigger = 446,

        // 004's ActionFactory2: the handler kind of a failed action (ActionFailureTracker); no row stores it yet.
        ActionFailure = 500,

        // 010's clean-up jobs (its hidden-name copy): each family's five (six) kinds in the order of the
        // handlers' lists (Delete, SoftDelete, Disable, Init, Recalculate). Accessors and sessions of the
        // webhook renewal are picked by the Recalculate kinds the webhook definitions are stored under.
        CalculatedColumn = DeleteCalculatedExpression,
        EmptyCalculatedColumn = SoftDeleteCalculatedExpression,
        CalculateFileOrFolderLink = DisableCalculatedExpression,
        CalculateFileOrFolderLinkMultipleSites = InitCalculatedExpression,
        CalculatedColumnMultipleSites = RecalculateCalculatedExpression,
        CreateConfiguraitonCA = RecalculateCalculatedExpression,
        CalculatedExpression = RecalculateCalculatedExpression,
        HttpTrigger = DeleteTriggeredAction,
        EmptyHttpTrigger = SoftDeleteTriggeredAction,
        HttpFileTrigger = DisableTriggeredAction,
        HttpFileTriggerMultipleSites = InitTriggeredAction,
        HttpTriggerMultipleSites = RunTriggeredAction,
        // The retry jobs' lists: per kind a triplet (aggregation, metadata, expression) or the triggered action.
        FlowRun_SPN_AvgApplyOnTriggeredFlow = DeleteAggregation,
        FlowRun_SPN_SumApplyOnTriggeredFlow = DeleteMetadata,
        FlowRun_SPN_CountApplyOnTriggeredFlow = DeleteCalculatedExpression,
        FlowRun_SPN_TriggeringApplyOnTriggeredFlow = DeleteTriggeredAction,
        FlowRun_SPN_AvgApplyOnScheduledFlow = SoftDeleteAggregation,
        FlowRun_SPN_SumApplyOnScheduledFlow = SoftDeleteMetadata,
        FlowRun_SPN_CountApplyOnScheduledFlow = SoftDeleteCalculatedExpression,
        FlowRun_SPN_TriggeringApplyOnScheduledFlow = SoftDeleteTriggeredAction,
        FlowRun_SPN_AvgApplyOnHttpTriggeredFlow = DisableAggregation,
        FlowRun_SPN_SumApplyOnHttpTriggeredFlow = DisableMetadata,
        FlowRun_SPN_CountApplyOnHttpTriggeredFlow = DisableCalculatedExpression,
        HttpTriggeringCalculation = DisableTriggeredAction,
        WebhookApplied_SiteColumn_Aggregation_Avg = InitAggregation,
        WebhookApplied_SiteColumn_Aggregation_Sum = InitMetadata,
        WebhookApplied_SiteColumn_Aggregation_Count = InitCalculatedExpression,
        WebhookApplied_SiteColumn_Triggering = InitTriggeredAction,
        WebhookApplied_Aggregation_Avg = RecalculateAggregation,
        WebhookApplied_Aggregation_Sum = RecalculateMetadataSource,
        WebhookApplied_Aggregation_Count = RecalculateCalculatedExpression,
        MetadataInheritanceCalculationForWebhook = RecalculateMetadataTarget,
        TriggeringCalculationForWebhook = RunTriggeredAction
    }

    /// <summary>
    /// Explicit values because statuses are stored as integers; keep existing numbers unchanged.
    /// </summary>
    public enum ActionStatus
    {
        NotStarted = 0, 
        InProgress = 1, 
        Failed = 2, 
        Completed = 3,
        Postponed = 4,

        // 010's names: a failed action, one running (processing), one done.
        Fail = Failed,
        Processing = InProgress,
        Processed = InProgress,
        Finished = Completed
    }

    public enum ModerationStatus
    {
        Approved = 0,
        Rejected = 1,
        Pending = 2,
        Draft = 3,
        Unknown = -1
    }

    public enum HistoryStatus
    {
        Failed = 0,
        Successful = 1
    }
}
