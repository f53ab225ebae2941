using System;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.DefinitionAttributes
{
    /// <summary>
    /// More than one attribute may be placed on a target, so one member can be exposed under
    /// several keys.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Method,
AllowMultiple = true)]
    public class ExecutablePlaceHolderAttribute : Attribute
    {
        public ExecutablePlaceHolderAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        /// <summary>
        /// replacement for the placeholderholder in the model
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// replacement for the key that needs to be placed in the expression for the expression evaluation
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Defines if by default this context node will be expanded when sent to the client
        /// </summary>
        public bool ExpandedByDefault { get; set; }

        /// <summary>
        /// The type of the context used to hold this placeholder
        /// </summary>
        public Type ParentContext { get; set; }
    }
}
