namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>
    /// The names under which the two halves of ExcelProcessorsManager ask a processor whether it
    /// takes a tag and whether it post-processes the sheet (written from those callers; they are
    /// CanProcess and CanPostProcess of the half above).
    /// </summary>
    public abstract partial class BaseExcelProcessor
    {
        public bool IsTagMatch(string tag) => CanProcess(tag);

        public bool AcceptsGeneric(string tag) => CanProcess(tag);

        public bool ProvidesTagPostProcessing => CanPostProcess();

        public bool IsApplicable() => CanPostProcess();
    }
}
