/*
 * Extends the base placeholder context provider so that, in addition to the types the base class
 * discovers, it also picks up placeholder context types declared in this assembly, such as the API
 * key functions, and removes duplicates.
 */
using zenririx.Common.ServiceData.Calculations;
using CalculatedExpression = zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts;
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;

namespace zenririx.SPNotifications.Common.Expressions.PlaceHolders
{
    public class NotificationsPlaceHoldersContextsProvider : PlaceHoldersContextsProvider
    {
        public NotificationsPlaceHoldersContextsProvider(IPlaceHoldersFactory placeHoldersFactory, CalculatedExpression.ExpressionAcceleratorType acceleratorsToUseIn)
            : base(placeHoldersFactory, acceleratorsToUseIn)
        {
        }
        protected override IEnumerable<Type> GetAvailablePlaceHolderContextTypes()
        {
            // Materialises the base list so it can be extended.
            var ctxTypes = base.GetAvailablePlaceHolderContextTypes().ToList();

            // Scans the assembly containing this provider for placeholder context types and
            // appends them.
            ctxTypes.AddRange(GetAvailablePlaceHolderContextTypesFromAssembly(typeof(NotificationsPlaceHoldersContextsProvider).Assembly));

            // 007 and 019 build as one assembly here, so its types are in the base list already.
            return ctxTypes.Distinct();
        }
    }
}
