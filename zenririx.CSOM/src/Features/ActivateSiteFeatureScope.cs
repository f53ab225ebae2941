/*
 * Applies the activate-then-restore scope to a site collection feature, checking, activating and
 * deactivating it through the context's Site.
 */
using Microsoft.SharePoint.Client;
using System;

namespace zenririx.CSOM.Features
{
    public class ActivateSiteFeatureScope : ActivateFeatureScopeBase
    {
        public ActivateSiteFeatureScope(ClientContext context, Guid sitefeatureId)
            : base(context, sitefeatureId)
        { }

        public override void ActivateFeature()
        {
            this.Context.Site.ActivateFeature(this.FeatureId, false, 30);
        }

        public override void DeactivateFeature()
        {
            this.Context.Site.DeactivateFeature(this.FeatureId);
        }

        public override bool IsFeatureActivated()
        {
            // The base constructor uses this answer to decide whether the scope activates the
            // feature and later deactivates it.
            return this.Context.Site.IsFeatureActive(this.FeatureId);
        }
    }
}
