/*
 * Lets each test get its own site: Create writes the given JSON, with a new Url added, as one file
 * in SiteStore.Folder and returns that url. Every file is named after a fresh GUID, so tests never
 * share a site and can run in parallel. The static constructor runs once, before the first Create,
 * and deletes the files that earlier runs left behind. Tasks is the shared description that the
 * CSOM and normalizer tests read.
 */
using System;
using System.IO;
using Microsoft.SharePoint.Client.StandIn;

namespace zenririx.Tests.CSOM
{
    /// <summary>
    /// Writes a site collection, described in JSON, into the SharePoint stand-in's store folder
    /// (appSetting SharePointStandIn.StoreFolder) under a url of its own, and gives that url.
    /// </summary>
    internal static class TestSite
    {
        /// <summary>
        /// Items 4 and 5 sit in folder item 3 (FSObjType 1) through FileDirRef 'Sub'. City points
        /// at the Cities list by its Id, and Owner's LookupId 7 is the one principal. Tasks and
        /// Solution Studio have versioning on.
        /// </summary>
        public const string Tasks = @"{
  'Principals': [ { 'Id': 7, 'LoginName': 'i:0#.f|membership|anna@contoso.com', 'Title': 'Anna', 'Email': 'anna@contoso.com' } ],
  'Webs': [ { 'Title': 'Projects', 'Lists': [
    { 'Title': 'Cities', 'Id': '6c0b5a0e-5f0e-4b8a-9d36-2f1a4c5e7d01',
      'Items': [ { 'Id': 1, 'Values': { 'Title': 'Oslo' } }, { 'Id': 2, 'Values': { 'Title': 'Bergen' } } ] },
    { 'Title': 'Tasks', 'Url': 'Lists/Tasks', 'EnableVersioning': true, 'Fields': [
        { 'InternalName': 'Status', 'Type': 'Choice' }, { 'InternalName': 'Score', 'Type': 'Number' },
        { 'InternalName': 'City', 'Type': 'Lookup', 'LookupList': '6c0b5a0e-5f0e-4b8a-9d36-2f1a4c5e7d01' },
        { 'InternalName': 'Owner', 'Type': 'User' }, { 'InternalName': 'Due', 'Type': 'DateTime' } ],
      'Items': [
        { 'Id': 1, 'Values': { 'Title': 'A', 'Status': 'Open', 'Score': 5, 'City': { 'LookupId': 1, 'LookupValue': 'Oslo' },
                               'Owner': { 'LookupId': 7, 'LookupValue': 'Anna' }, 'Due': '2024-05-01T00:00:00Z' } },
        { 'Id': 2, 'Values': { 'Title': 'B', 'Status': 'Closed', 'Score': 9 } },
        { 'Id': 3, 'Values': { 'Title': 'Sub', 'FSObjType': 1 } },
        { 'Id': 4, 'Values': { 'Title': 'C', 'Status': 'Open', 'Score': 1, 'FileDirRef': 'Sub' } },
        { 'Id': 5, 'Values': { 'Title': 'D', 'Status': 'Open', 'Score': 7, 'FileDirRef': 'Sub' } } ] },
    { 'Title': 'Documents', 'BaseTemplate': 101, 'Url': 'Shared Documents' },
    { 'Title': 'Solution Studio', 'BaseTemplate': 101, 'Url': 'sbSolutionStudio', 'EnableVersioning': true } ] } ]
}";

        /// <summary>
        /// The pattern matches only files named by Create, whose name is "sites_" followed by "t"
        /// and a GUID.
        /// </summary>
        static TestSite()
        {
            // sites of earlier runs
            foreach (var old in Directory.GetFiles(SiteStore.Folder, "sites_t*.json"))
            {
                File.Delete(old);
            }
        }

        /// <summary>Stores the site described by json (without its Url) and returns its new url.</summary>
        public static string Create(string json)
        {
            // The "N" format gives 32 hex digits with no dashes, so the name fits both the url
            // path and the file name.
            var name = "t" + Guid.NewGuid().ToString("N");
            // Every site uses the same host and port and differs only in its last path segment.
            var url = "http://127.0.0.1:8089/sites/" + name;
            var file = Path.Combine(SiteStore.Folder, "sites_" + name + ".json");
            // The JSON must begin with '{' and must not have its own Url. Leading whitespace is
            // trimmed and the first '{' is dropped, so "{ 'Webs': ... }" becomes "{ 'Url':
            // '<url>', 'Webs': ... }".
            File.WriteAllText(file, "{ 'Url': '" + url + "'," + json.TrimStart().Substring(1));
            return url;
        }
    }
}
