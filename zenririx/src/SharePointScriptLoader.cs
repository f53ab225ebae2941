/*
 * Resolves a script file name against the current SharePoint web and returns the file's content
 * through FileDataProvider. Recognized prefixes are replaced by a web or site address, and the
 * result is made web-relative. Names that fall outside the web or lack the expression extension
 * are rejected with an exception.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.SPExpressions.ExpressionTypes;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using System;

sealed class SharePointScriptLoader : IExternalScriptLoader
{
	private readonly ClientContext clientContext;

	public SharePointScriptLoader(ClientContext context)
	{
		this.clientContext = context;
	}

	public ClientContext GetClientContext()
	{
		return this.clientContext;
	}

	#region IExternalScriptLoader

	public string GetScriptCode(string filename)
	{
		string calculatedUrl = this.CalculateAbsoluteFilename(filename);
		return new FileDataProvider(this.GetClientContext()).LoadFileContent(calculatedUrl, 512);
	}

	#endregion IExternalScriptLoader

	private string CalculateAbsoluteFilename(string filename)
	{
		string webAbsoluteUrl = GetClientContext().Url;
		string webRelative = UrlUtility.GetRelativeUrl(GetClientContext().Url);

		// The four prefix checks run in sequence on the updated filename. Each one cuts a fixed
		// number of leading characters from whatever the earlier checks left, then combines the
		// rest with the web URL, the web-relative path, the site's server-relative URL or the site
		// URL.
		if (0 == filename.IndexOf(ConstsSolutionHandlerService.Prefix_SpHostUrl))
		{
			filename = UrlUtility.CombineUrl(webAbsoluteUrl, filename.Substring(12));
		}
		if (0 == filename.IndexOf(ConstsSolutionHandlerService.Prefix_SpHostUrlEnc))
		{
			filename = UrlUtility.CombineUrl(webRelative, filename.Substring(26));
		}
		if (0 == filename.IndexOf(ConstsSolutionHandlerService.Prefix_SpSite))
		{
			GetClientContext().Site.EnsureProperty(s => s.ServerRelativeUrl);
			filename = UrlUtility.CombineUrl(this.GetClientContext().Site.ServerRelativeUrl, filename.Substring(27));
		}
		if (0 == filename.IndexOf(ConstsSolutionHandlerService.Prefix_SpSiteEnc))
		{
			GetClientContext().Site.EnsureProperty(s => s.Url);
			filename = UrlUtility.CombineUrl(this.GetClientContext().Site.Url, filename.Substring(13));
		}

		string relativeFileUrl = UrlUtility.MakeSiteRelativeUrl(filename, webAbsoluteUrl);

		// The comparison is case-insensitive and needs a trailing slash. For web "/sites/a", a
		// file at "/sites/ab/x.js" fails even though its path starts with the same text.
		if (!relativeFileUrl.StartsWith(webRelative.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
		{
			throw new Exception($"The filename {filename} could not be mapped to the current context. Url infromation: \"{webAbsoluteUrl}\"; webRelative is \"{webRelative}\"");
		}

		if (!relativeFileUrl.EndsWith(ConstsJavaScriptExpressionProcessor.JavaScriptExpressionExtension, StringComparison.OrdinalIgnoreCase))
		{
			throw new Exception($"The filename {filename} could not be mapped to the current context.");
		}
		return relativeFileUrl;
	}
}
