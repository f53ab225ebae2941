/*
 * Carries the values evaluated from the action's expressions for one run: the target list URL and
 * its type, the conflict behaviour, the validated file name and the folder path.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.MergePdfDocuments
{
    internal class MergePdfDocumentsActionExpressionsResults
    {
        private string targetListUrl;
        private string targetListUrlType;
        /// <summary>
        /// Set from EnumUtil.ParseEnum and compared with FAIL to decide whether an existing target
        /// file stops the run.
        /// </summary>
        private CSOM.DataProviders.ESaveFileConflictResolveType conflictBehaviour;
        private string targetFileName;
        private string targetFolderPath;

        public MergePdfDocumentsActionExpressionsResults() { }
        public string TargetListUrl { get => this.targetListUrl; set => this.targetListUrl = value; }
        public string TargetListUrlType { get => this.targetListUrlType; set => this.targetListUrlType = value; }
        public CSOM.DataProviders.ESaveFileConflictResolveType ConflictBehaviour { get => this.conflictBehaviour; set => this.conflictBehaviour = value; }
        public string TargetFileName { get => this.targetFileName; set => this.targetFileName = value; }
        public string TargetFolderPath { get => this.targetFolderPath; set => this.targetFolderPath = value; }
    }
}
