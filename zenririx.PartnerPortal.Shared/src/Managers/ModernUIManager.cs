/*
 * Reports whether a SharePoint web shows the classic or modern lists and libraries experience, and
 * switches it by adding or removing a web-scoped feature. The constructor calls Init, which loads
 * the web template and the site and web feature collections in one round trip. From them it
 * derives IsModernSite, ClassicExperienceUsed, EnableSwitch and SwitchDetails. Unless forced,
 * TurnOffModernUI and TurnOnModernUI are gated on those flags, so they rely on Init having run
 * against the same context. Errors during construction are recorded in IsError rather than thrown.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Diagnostics;
using System.Linq;

namespace zenririx.PartnerPortal.Shared.Managers
{
    public class ModernUIManager
    {
        /// <summary>
        /// The site-scoped feature is only checked, never changed; the web-scoped feature is the
        /// one that the two Turn methods add or remove.
        /// </summary>
        private static readonly Guid FeatureId_ClassicExperience_Site = new Guid("E3540C7D-6BEA-403C-A224-1A12EAFEE4C4");
        private static readonly Guid FeatureId_ClassicExperience_Web = new Guid("52E14B6F-B1BB-4969-B89B-C4FAA56745EF");

        private readonly ClientContext Context;

        /// <summary>
        /// Indicates whether switching ModernUI to classic is possible considering site template and feature activation status 
        /// </summary>
        public bool EnableSwitch { get; private set; }

        /// <summary>
        /// Indicates whether current site uses Modern UI
        /// </summary>
        public bool IsModernSite { get; set; }

        /// <summary>
        /// Indicates whether current site uses classic UI
        /// </summary>
        public bool ClassicExperienceUsed { get; private set; }

        /// <summary>
        /// Indicates whether there is an error obtaining info about site's UI
        /// </summary>
        public bool IsError { get; private set; }

        /// <summary>
        /// Contains additional info regarding switching site's UI
        /// </summary>
        public string SwitchDetails { get; private set; }        

        public ModernUIManager(ClientContext context)
        {
            if(context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }            

            this.Context = context;
            this.ClassicExperienceUsed = false;
            this.EnableSwitch = true;
            this.IsModernSite = false;
             
            // Any failure in Init, including a failed round trip, leaves the object usable with
            // EnableSwitch false and IsError true, so callers must check IsError rather than
            // catch.
            try
            {
                this.Init();
            }
            catch(Exception)
            {
                this.SwitchDetails = "Unexpected error occurred while reading site experience.";
                this.EnableSwitch = false;
                this.IsError = true;
            }          
        }
       
        /// <summary>
        /// Init the ModernUIManager by loading web and site properties and initializing private fields
        /// </summary>
        public void Init()
        {
            this.Context.Load(this.Context.Web, w => w.WebTemplate);
            this.Context.Load(this.Context.Web, w => w.Features);
            this.Context.Load(this.Context.Site, s => s.Features);

            this.Context.ExecuteQueryRetry();

            // Only the GROUP and SITEPAGEPUBLISHING templates count as modern, compared ignoring
            // case.
            this.IsModernSite = string.Equals(Context.Web.WebTemplate, "GROUP", StringComparison.OrdinalIgnoreCase)
                             || string.Equals(Context.Web.WebTemplate, "SITEPAGEPUBLISHING", StringComparison.OrdinalIgnoreCase);
            
            // The checks below run in priority order: the site feature, then a modern template,
            // then the web feature. Example: a web on another template with only the web feature
            // active ends with ClassicExperienceUsed true and EnableSwitch true, so
            // TurnOnModernUI(false) goes ahead.
            var siteFeatureActivated = this.Context.Site.Features.Any(f => f.DefinitionId == ModernUIManager.FeatureId_ClassicExperience_Site);  
            var webFeatureActivated = this.Context.Web.Features.Any(f => f.DefinitionId == ModernUIManager.FeatureId_ClassicExperience_Web);


            //Classic SharePoint Lists and Libraries experience feature is activated on site collection level, switching modern UI off is not possible
            if (siteFeatureActivated)
            {
                this.ClassicExperienceUsed = true;
                this.EnableSwitch = false;
                this.SwitchDetails = "Switching to modern experience is not possible because SharePoint Lists and Libraries experience feature is activated on a site collection level which turned off the new SharePoint experience for whole site collection.";

                return;
            }            

            //Site is modern and the feature is not supported on these site templates
            if (this.IsModernSite == true)
            {
                this.ClassicExperienceUsed = false;
                this.EnableSwitch = false;
                this.SwitchDetails = "Teams Group and Communication site templates do not support switching to classic experience.";

                return;
            }           

            if (webFeatureActivated)
            {
                this.ClassicExperienceUsed = true;
                this.EnableSwitch = true;
                this.SwitchDetails = "";

                return;
            }

            // With neither feature active on a non-modern template, the modern experience is in
            // use and switching to classic is allowed.
            this.ClassicExperienceUsed = false;
            this.EnableSwitch = true;
            this.SwitchDetails = "";
        }

        public bool TurnOffModernUI(bool force)
        {
            var result = false;

            // Unforced, this runs only when the modern experience is in use and switching is
            // allowed. The force flag skips that check and is also passed to the feature
            // activation.
            if(force == true || (this.ClassicExperienceUsed == false && this.EnableSwitch != false))
            {
                try
                {
                    // Even when forced, modern templates are skipped, and the method returns false
                    // without any server call.
                    if (this.IsModernSite == false)
                    {
                        this.Context.Web.Features.Add(ModernUIManager.FeatureId_ClassicExperience_Web, force, FeatureDefinitionScope.None);
                        this.Context.ExecuteQueryRetry();

                        result = true;
                    }
                }
                catch(Exception ex)
                {
                    // Failures are only traced; the caller sees them as a false result.
                    Trace.TraceError("Modern UI feature off: " + ex.ToString());
                }
            }
            
            return result;
        }

        public bool TurnOnModernUI(bool force)
        {
            var result = false;

            // Unlike TurnOffModernUI, there is no template check here, so a forced call attempts
            // the removal on any web.
            if (force == true || (this.ClassicExperienceUsed == true && this.EnableSwitch != false))
            {
                try
                {
                    this.Context.Web.Features.Remove(ModernUIManager.FeatureId_ClassicExperience_Web, force);
                    this.Context.ExecuteQueryRetry();

                    result = true;
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Modern UI feature on: " + ex.ToString());
                }
            }
            
            return result;
        }
    }
}
