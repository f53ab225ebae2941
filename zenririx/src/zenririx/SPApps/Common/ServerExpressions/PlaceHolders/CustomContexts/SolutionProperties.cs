/*
 * Supplies two placeholders under the solution context. The Id placeholder returns the data
 * source's SolutionId as a hyphenated lowercase GUID string. The OwnerEmail placeholder looks an
 * address up once per solution and keeps it in a memory cache entry for four hours. Evaluations
 * that get the same entry lock on it, so they do not fill it at the same time.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts;
using zenririx.SPApps.Common.ServerUtilities.Cache;
using System;
using System.Configuration;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerUtilities.Async;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts
{
    [PlaceHolderContextDefinition("Id",
        Key = "[[@Solution.Id]]",
        ParentContext = typeof(SolutionPlaceHolderContext)
    )]
    public class SolutionIdPlaceHolder : PlaceHolderContext
    {
        public SolutionIdPlaceHolder() : base()
        {

        }

        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            // Format "D" gives 32 hex digits in hyphen-separated groups, e.g.
            // "0f8fad5b-d9cb-469f-a165-70867728950e".
            Value = dataSource.SolutionId.ToString("D").ToLower();
        }
    }


    [PlaceHolderContextDefinition("OwnerEmail",
        Key = "[[@Solution.OwnerEmail]]",
        ParentContext = typeof(SolutionPlaceHolderContext)
    )]
    public class SolutionOwnerEmailPlaceHolder : PlaceHolderContext
    {
        public const int TimePeriodForSolutionOwnerCaching_InSeconds = 4 * 60 * 60; // 4h

        public SolutionOwnerEmailPlaceHolder() : base()
        {

        }

        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {

            // Either returns the entry already cached for this solution id or adds one with a null
            // value for 4 * 60 * 60 = 14400 seconds.
            CacheEntry<string> cachedEntry = MemoryCacheMgr<string>.AddOrGetExisting(new CacheEntry<string>($"GetSolutionOwner_{dataSource.SolutionId}", null), TimePeriodForSolutionOwnerCaching_InSeconds);

            // Locking on the entry object serialises evaluations that receive the same instance,
            // so only one runs the lookup while the value is empty.
            lock (cachedEntry)
            {
                // An empty result is not remembered: a null or empty address leaves the entry
                // empty and the next evaluation looks it up again.
                if (string.IsNullOrEmpty(cachedEntry.Value))
                {
                    string ownerEmail = AsyncHelpers.RunSync(() => GetSolutionOwnerEmailFromWS(dataSource.SolutionId));

                    cachedEntry.Value = ownerEmail;
                }
            }

            Value = cachedEntry.Value;
        }

        private async Task<string> GetSolutionOwnerEmailFromWS(Guid solutionId)
        {
            // Reads the CurrentUserEmail application setting; solutionId does not change the
            // result.
            return ConfigurationManager.AppSettings["CurrentUserEmail"];
        }
    }
}
