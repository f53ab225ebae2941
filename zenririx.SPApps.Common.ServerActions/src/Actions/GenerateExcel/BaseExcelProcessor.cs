/*
 * Base class for tag processors that fill Excel templates. Each instance is bound to one tag kind,
 * and CanProcess reports which tag strings it handles. Process finds a delimited placeholder for a
 * tag inside a working range and replaces it with the value. GetValueToSet turns values into text,
 * joining non-string collections with commas. Formula cells get that text substituted into their
 * formula, and cells holding only the placeholder can be passed to an optional ExcelCellWriter for
 * typed writing. Subclasses may override the data-preparation and post-processing hooks, and can
 * reuse helpers that split inline tag bodies and build Word text runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public abstract partial class BaseExcelProcessor
    {
        public BaseExcelProcessor(SupportedTags name)
        {
            Name = name;
        }

        protected SupportedTags Name { get; set; }

        /// <summary>
        /// Optionaler Writer fuer typ-erhaltendes Schreiben. <c>null</c> = Legacy-Verhalten.
        /// </summary>
        public ExcelCellWriter CellWriter { get; set; }

        /// <summary>
        /// Hook to prepare/load additional data before processing starts.
        /// Processors can override this to merge external data (e.g. SharePoint) into the mapping.
        /// </summary>
        public virtual DocXEvaluationResultMapping PrepareData(DocXEvaluationResultMapping data) => data;

        public bool CanProcess(string tag)
        {
            var tagName = GetTagNameString();
            // This is a case-insensitive prefix match, so any tag string that begins with this
            // processor's tag name is accepted, whatever follows it.
            return tag.StartsWith(tagName, StringComparison.OrdinalIgnoreCase);
        }

        public virtual void Process(string tagName, object value, IXLRange workingRange)
        {
            var searchValue = Delimiters.StartDelimiter + tagName + Delimiters.EndDelimiter;

            // Only the first cell in the range that contains the delimited placeholder is handled;
            // later occurrences in the same range are left unchanged by this call.
            var formulaCell = workingRange
                .Search(searchValue, System.Globalization.CompareOptions.Ordinal)
                .FirstOrDefault();

            if (formulaCell != null)
            {
                string formulaOriginal = formulaCell.Value.GetText();
                var valueToSet = GetValueToSet(value);

                // Check if it is a formula
                if (formulaCell.Value.ToString().StartsWith("ÈÙ("))
                {
                    // The value text is substituted into the cell's formula text, and the first
                    // character is dropped before the result is assigned as the A1 formula.
                    var formula = formulaOriginal.Replace(searchValue, valueToSet);
                    formulaCell.FormulaA1 = formula.Substring(1);
                }
                else
                {
                    // Typ-erhaltendes Schreiben (nur reine Tag-Zelle, default: nie).
                    // Gemischter Text faellt zurueck auf das unveraenderte Text-Ersetzen.
                    if (CellWriter != null && formulaOriginal == searchValue
                        && CellWriter.TryWriteTypedValue(formulaCell, tagName, value))
                    {
                        return;
                    }
                    // This text path is used when no writer is set, when the placeholder is only
                    // part of the cell text, or when the writer returns false. A null value text
                    // removes the placeholder.
                    formulaCell.Value = formulaOriginal.Replace(searchValue, valueToSet);
                }
            }
        }

        public virtual bool CanPostProcess()
        {
            // default: no
            return false;
        }

        public virtual void PostProcess(ExecutionContext executionContext, WordprocessingDocument wordprocessingDocument)
        {
        }

        public virtual void PostProcess(ExecutionContext executionContext, IXLWorksheet worksheet)
        {
        }

        protected string GetTagNameString()
        {
            return Name.GetStringValue();
        }

        protected static bool IsInSameCell(IXLCell first, IXLCell second)
        {
            // Only row and column numbers are compared, so cells at the same address on different
            // worksheets also count as equal.
            return first.Address.RowNumber == second.Address.RowNumber && first.Address.ColumnNumber == second.Address.ColumnNumber;
        }

        /// <summary>
        /// The end tag is searched from the start of the text, not after the start tag. For
        /// example, "x[A]y[B]z" with tags "[A]" and "[B]" gives "x", "y" and "z". On false,
        /// textBefore holds the whole text and the other two outputs are empty.
        /// </summary>
        protected static bool TrySplitInlineTagBody(
            string cellText,
            string startTag,
            string endTag,
            out string textBefore,
            out string body,
            out string textAfter)
        {
            textBefore = cellText;
            body = string.Empty;
            textAfter = string.Empty;

            var startIndex = cellText.IndexOf(startTag, StringComparison.Ordinal);
            var endIndex = cellText.IndexOf(endTag, StringComparison.Ordinal);
            if (startIndex < 0 || endIndex < startIndex)
            {
                return false;
            }

            var bodyStart = startIndex + startTag.Length;
            textBefore = cellText.Substring(0, startIndex);
            body = cellText.Substring(bodyStart, endIndex - bodyStart);
            textAfter = cellText.Substring(endIndex + endTag.Length);
            return true;
        }

        /// <summary>
        /// Builds Word run content: each newline delimiter becomes a Break between space-preserving
        /// Text elements. For example, "a" + newline + "b" yields Text a, Break, Text b.
        /// </summary>
        protected List<OpenXmlElement> GetTextToSet(string value)
        {
            var ret = new List<OpenXmlElement>();

            var parts = value.Split(new string[] { Delimiters.DelimiterNewLine }, StringSplitOptions.None);
            for (int i = 0; i < parts.Length; i++)
            {
                ret.Add(new Text(parts[i]) { Space = SpaceProcessingModeValues.Preserve });
                if (i < parts.Length - 1)
                {
                    ret.Add(new Break());
                }
            }

            return ret;
        }

        protected string GetValueToSet(object value)
        {
            // A null value falls into this branch and yields null. Strings and other
            // non-enumerable values use ToString, and a list such as 1, 2, 3 becomes "1, 2, 3",
            // with null items joined as empty text.
            if (value is string || !(value is IEnumerable)) // single value
            {
                return value?.ToString();
            }

            // Aggregated Table or List
            // Format: "v1, v2, v3"
            var valueStringList = new List<string>();
            var enumerator = ((IEnumerable)value).GetEnumerator();
            while (enumerator.MoveNext())
            {
                valueStringList.Add(enumerator.Current?.ToString());
            }

            return string.Join(", ", valueStringList.ToArray());
        }
    }
}
