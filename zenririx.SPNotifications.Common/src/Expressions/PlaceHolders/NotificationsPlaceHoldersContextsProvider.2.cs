/*
 * Extends the placeholder context provider so that expressions can use placeholder context types
 * declared in the assembly containing this class.
 */
namespace zenririx.SPNotifications.Common.Expressions.PlaceHolders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using zenririx.SPApps.Common.ServerExpressions;
    using zenririx.Common.ServiceData.Calculations.CalculatedExpression;

    /// <summary>
    /// The notifications placeholders context provider class; it adds the placeholder context types of this assembly to the available ones
    /// </summary>
    public class NotificationsPlaceHoldersContextsProvider : PlaceHoldersContextsProvider
    {
        public NotificationsPlaceHoldersContextsProvider(IPlaceHoldersFactory placeHoldersFactory, ExpressionAcceleratorType acceleratorsToUseIn) : base(placeHoldersFactory, acceleratorsToUseIn)
        {
        }

        /// <summary>
        /// Starts from the base list and appends the types found in this assembly. The results are
        /// not deduplicated, so a type present in both lists appears twice.
        /// </summary>
        protected override IEnumerable<Type> GetAvailablePlaceHolderContextTypes()
        {
            List<Type> placeHolderContextTypes = base.GetAvailablePlaceHolderContextTypes().ToList();
            placeHolderContextTypes.AddRange(GetAvailablePlaceHolderContextTypesFromAssembly(typeof(NotificationsPlaceHoldersContextsProvider).Assembly));
            return placeHolderContextTypes;
        }
    }
}
