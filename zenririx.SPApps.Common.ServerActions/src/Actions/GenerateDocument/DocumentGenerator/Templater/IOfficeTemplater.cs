/*
 * Declares a templater that processes a document stream and fills it with mapped evaluation data
 * and a creator name.
 */
using System.IO;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater
{
    public interface IOfficeTemplater
    {
        MemoryStream ProcessDocument(MemoryStream fileStream);
        MemoryStream SetData(MemoryStream fileStream, DocXEvaluationResultMapping data, string creator);
    }
}
