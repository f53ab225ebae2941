namespace zenririx.Common.ServiceData.Calculations.CalculatedExpression
{
    /// <summary>
    /// PlaceholderGroup
    /// </summary>
    public enum PlaceholderGroup
    { 
        /// <summary>
        /// None
        /// </summary>
        None = 0x000
        ,
        /// <summary>
        /// Common
        /// </summary>
        Common = 0x001
        ,
        /// <summary>
        /// Form
        /// </summary>
        Form = 0x002
        ,
        /// <summary>
        /// FormFieldProperty
        /// </summary>
        FormFieldProperty = 0x004
        ,
        /// <summary>
        /// Sublist
        /// </summary>
        Sublist = 0x008
        ,
        /// <summary>
        /// SublistForm
        /// </summary>
        SublistForm = 0x010
        ,
        /// <summary>
        /// ModernFormFieldProperty
        /// </summary>
        ModernFormFieldProperty = 0x020
        ,
        /// <summary>
        /// AzureAD
        /// </summary>
        AzureAD = 0x040
        ,
        /// <summary>
        /// Text variables (a,b,c,d,e,f,g)
        /// </summary>
        Variable = 0x080
        ,
        /// <summary>
        /// Actions output placholhers (ActionResult[])
        /// </summary>
        ActionsOutput = 0x100
        ,
        /// <summary>
        /// All
        /// </summary>
        All = 0x1ff

        ,
        /// <summary>
        /// AvailableGroups_Default
        /// </summary>
        AvailableGroups_Default = Common | Form | FormFieldProperty
        ,
        /// <summary>
        /// AvailableGroups_RF
        /// </summary>
        AvailableGroups_RF = Common | Form | FormFieldProperty | Sublist
        ,
        /// <summary>
        /// SkyForms
        /// </summary>
        AvailableGroups_SkyForms = Common | Form | FormFieldProperty | Sublist | SublistForm | ModernFormFieldProperty | AzureAD | Variable | ActionsOutput
        ,
        /// <summary>
        /// TriggeredActions
        /// </summary>
        AvailableGroups_ListActions_List = Common | AzureAD | Variable | ActionsOutput
        ,
        /// <summary>
        /// TriggeredActions (Item)
        /// </summary>
        AvailableGroups_ListActions_Item = Common | Form | AzureAD | Variable | ActionsOutput
        ,
        // Further groups the placeholder contexts are filed under, one bit each.
        ContextLevel = 0x200
        ,
        CommonVariablesAndProps = 0x400
        ,
        Server = 0x800
        ,
        GettingValuesFromContext = 0x1000
        ,
        CustomPlaceholders1 = 0x2000
        ,
        HIDDEN = 0x4000
        ,
        BasicExpression = 0x8000
    }
}
