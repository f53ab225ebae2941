/*
 * Inspects a SharePoint web and its site collection to decide whether the list experience can be
 * switched between modern and classic. It makes that switch by adding or removing a feature on the
 * web. The constructor runs Init, which fills IsModernSite, ClassicExperienceUsed, EnableSwitch
 * and SwitchDetails. TurnOffModernUI and TurnOnModernUI read those flags to guard the change
 * unless force is passed. A failure in Init is caught and reported through IsError rather than
 * thrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace zenririx.PartnerPortal.Shared.Managers
{
	public class ModernUIManager
	{
		//We cannot use constants because the types are not exposed through the package
		private static readonly Guid FeatureId_ClassicExperience_Site = new Guid("E3540C7D-6BEA-403C-A224-1A12EAFEE4C4");
		private static readonly Guid FeatureId_ClassicExperience_Web = new Guid("52E14B6F-B1BB-4969-B89B-C4FAA56745EF");

		private readonly ClientContext Context;

		public bool EnableSwitch
		{
			get; private set;
		}

		public bool IsModernSite
		{
			get; set;
		}

		public bool ClassicExperienceUsed
		{
			get; private set;
		}

		public bool IsError
		{
			get; private set;
		}

		public string SwitchDetails
		{
			get; private set;
		}

		public ModernUIManager(ClientContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			Context = context;
			ClassicExperienceUsed = false;
			EnableSwitch = true;
			IsModernSite = false;
			// Any failure while reading the web marks the manager as errored and disables
			// switching, so both toggles then act only when force is true.
			try
			{
				Init();
			}
			catch (Exception)
			{
				SwitchDetails = "Unexpected error occurred while reading site experience.";
				EnableSwitch = false;
				IsError = true;
			}

		}


		public void Init()
		{
			//1. Is modern site?
			Context.Load(Context.Web, w => w.WebTemplate);
			Context.Load(Context.Web, w => w.Features);
			Context.Load(Context.Site, s => s.Features);
			Context.ExecuteQueryRetry();

			// Template names are compared ignoring case, and only these two templates count as
			// modern.
			IsModernSite = (String.Equals(Context.Web.WebTemplate, "GROUP", StringComparison.OrdinalIgnoreCase) ||
							String.Equals(Context.Web.WebTemplate, "SITEPAGEPUBLISHING", StringComparison.OrdinalIgnoreCase));

			bool SiteFeature = Context.Site.Features.Any(f => f.DefinitionId == FeatureId_ClassicExperience_Site);
			bool WebFeature = Context.Web.Features.Any(f => f.DefinitionId == FeatureId_ClassicExperience_Web);

			// The checks run in order. The site-scope feature wins even on a modern template, then
			// the modern template decides, then the web-scope feature.
			if (SiteFeature) //Site Feature is turned on - we cannot fully switch back to modern UI
			{

				ClassicExperienceUsed = true;
				EnableSwitch = false;
				SwitchDetails = "Switching to modern experience is not possible because SharePoint Lists and Libraries experience feature is activated on a site collection level which turned off the new SharePoint experience for whole site collection.";

			}
			else if (IsModernSite) //We do not support switching back to classic UI on TEAM group sites either or Communication group
			{
				ClassicExperienceUsed = false;
				EnableSwitch = false;
				SwitchDetails = "Teams Group and Communication site templates do not support switching to classic experience.";
			}
			else if (WebFeature)
			{
				ClassicExperienceUsed = true;
				EnableSwitch = true;
				SwitchDetails = "";

			}
			else
			{
				ClassicExperienceUsed = false;
				EnableSwitch = true;
				SwitchDetails = "";
			}



		}

		public bool TurnOffModernUI(bool force)
		{
			bool result = false;

			if (force || (!ClassicExperienceUsed && EnableSwitch))
			{
				try
				{
					// On a modern template nothing is added and false is returned, even when force
					// is set. IsModernSite has a public setter, so a caller that changes it after
					// Init alters this check.
					if (!IsModernSite) //Switch is supported on a webb
					{
						Context.Web.Features.Add(FeatureId_ClassicExperience_Web, force,
							FeatureDefinitionScope.None);
						Context.ExecuteQueryRetry();
						result = true;
					}

				}
				catch (Exception e)
				{
					Trace.TraceError("Modern UI feature off: " + e.ToString());
				}
			}

			return result;
		}

		public bool TurnOnModernUI(bool force)
		{
			bool result = false;

			if (force || (ClassicExperienceUsed && EnableSwitch))
			{
				try
				{
					// Only the web feature is removed, so a site-scope activation stays in place.
					// Unlike TurnOffModernUI, this path does not check IsModernSite.
					Context.Web.Features.Remove(FeatureId_ClassicExperience_Web, force);
					Context.ExecuteQueryRetry();
					result = true;
				}
				catch (Exception e)
				{
					Trace.TraceError("Modern UI feature on: " + e.ToString());
				}
			}
			return result;
		}
	}
}
