/*
 * Pairs a Wordprocessing Run with an OpenXmlElement held in Parent; both are settable and null
 * until assigned.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater
{
    public class ContainerData
    {
        public ContainerData()
        {
        }

        public Run Container { get; set; }

        public OpenXmlElement Parent { get; set; }
    }
}
