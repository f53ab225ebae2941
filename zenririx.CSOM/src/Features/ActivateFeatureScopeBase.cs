/*
 * Turns a feature on for the lifetime of a using block. The constructor activates the feature only
 * if it is not already active, and Dispose deactivates it only in that case. A feature that was on
 * beforehand therefore stays on.
 */
using Microsoft.SharePoint.Client;
using System;

namespace zenririx.CSOM.Features
{
    public abstract class ActivateFeatureScopeBase : IDisposable
    {
        public readonly ClientContext Context;

        public readonly Guid FeatureId;

        private bool shouldBeDeactivated;

        protected bool ShouldBeDeactivated
        {
            get { return shouldBeDeactivated; }
        }

        public ActivateFeatureScopeBase(ClientContext context, Guid featureId)
        {
            this.Context = context;
            this.FeatureId = featureId;

            SetShouldBeDeactivated(false);

            // These abstract calls run from the base constructor, before any derived constructor
            // body, so overrides must rely only on Context and FeatureId.
            if (!this.IsFeatureActivated())
            {
                this.ActivateFeature();
                SetShouldBeDeactivated(true);
            }
        }

        private void SetShouldBeDeactivated(bool value)
        {
            shouldBeDeactivated = value;
        }

        public abstract bool IsFeatureActivated();

        public abstract void ActivateFeature();

        public abstract void DeactivateFeature();

        public void Dispose()
        {
            if (this.ShouldBeDeactivated)
            {
                this.DeactivateFeature();
            }
        }
    }
}
