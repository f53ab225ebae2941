/*
 * Declares a Word template processor that can prepare the mapping data, process a value for a tag
 * it accepts, and optionally post-process the open WordprocessingDocument.
 */
using DocumentFormat.OpenXml.Packaging;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors
{
    public interface IProcessor
    {
        DocXEvaluationResultMapping PrepareData(DocXEvaluationResultMapping data);
        void Process(string tagName, ContainerData data, object value);
        bool CanProcess(string tag);
        
        bool CanPostProcess();
        void PostProcess(ExecutionContext executionContext, WordprocessingDocument wordprocessingDocument);
    }
}
