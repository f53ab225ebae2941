/*
 * Works out how numeric and date placeholder values should be typed and formatted in Excel cells.
 * Resolve joins each parsed tag whose value is an id expression to a list field by internal name.
 * BuildHint then reads that field's type and schema XML attributes to give a value kind and, for
 * numbers and currency, an Excel number format. Tags that don't match, name no known field, or map
 * to an unsupported type get no entry.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>
    /// Resolves the parsed tags and the list fields to a map of placeholder key to
    /// <see cref="ExcelValueTypeHint"/>. Tag values are matched against the id expression
    /// pattern and joined to the fields by InternalName.
    /// </summary>
    public class ExcelValueTypeResolver
    {
        /// <summary>
        /// The pattern accepts Id[ followed by four dot-separated parts, the last being value or
        /// text. That is followed either by an Index[...] of digits, current or index with text
        /// ending in root, or by text ending in a whitespace-led Default[...] clause. For example,
        /// Id[Price.Price.Num.value] Index[current] x root matches, and Price is taken as the field
        /// internal name, the only group used here.
        /// </summary>
        private static readonly Regex PlaceholderRegex = new Regex(
            @"^Id\[(?<fieldInternalName>[^\.\]]+)\.(?<fieldName>[^\.\]]+)\.(?<interpreterName>[^\.\]]+)\.(?<valueExpressionType>value|text)\]"
            + @"(?:\s+Index\[(?<listItemId>\d+|current|index)\]\s+.*root$"
            + @"|.*\s+Default\[.*\]$)",
            RegexOptions.Compiled);

        public IDictionary<string, ExcelValueTypeHint> Resolve(List<ScopeData> tags, List<Field> fields)
        {
            var result = new Dictionary<string, ExcelValueTypeHint>();
            if (tags == null || fields == null)
            {
                return result;
            }

            // Field lookup ignores case, and a later field with the same internal name replaces an
            // earlier one.
            var fieldsByInternalName = new Dictionary<string, Field>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var field in fields)
            {
                fieldsByInternalName[field.InternalName] = field;
            }

            foreach (var scope in tags)
            {
                if (string.IsNullOrEmpty(scope.Key))
                {
                    continue;
                }

                // Scopes whose value is not a non-empty string are skipped.
                var idExpression = scope.Value as string;
                if (string.IsNullOrEmpty(idExpression))
                {
                    continue;
                }

                var match = PlaceholderRegex.Match(idExpression.Trim());
                if (!match.Success || !fieldsByInternalName.TryGetValue(match.Groups["fieldInternalName"].Value, out var field))
                {
                    continue;
                }

                var hint = BuildHint(field);
                if (hint != null)
                {
                    // A repeated key keeps the hint from its last matching scope.
                    result[scope.Key] = hint;
                }
            }

            return result;
        }

        private static ExcelValueTypeHint BuildHint(Field field)
        {
            var schemaXml = GetSchemaXml(field);
            var fieldType = field.TypeAsString;

            // Type names are compared exactly, and Calculated fields are treated as numbers
            // whatever their result type.
            switch (fieldType)
            {
                case "Number":
                    return new ExcelValueTypeHint
                    {
                        Kind = ExcelValueKind.Number,
                        NumberFormat = BuildNumberFormat(schemaXml)
                    };

                case "Currency":
                    return new ExcelValueTypeHint
                    {
                        Kind = ExcelValueKind.Number,
                        NumberFormat = BuildCurrencyFormat(schemaXml)
                    };

                case "Integer":
                case "Calculated":
                    return new ExcelValueTypeHint
                    {
                        Kind = ExcelValueKind.Number
                    };

                case "DateTime":
                    return new ExcelValueTypeHint
                    {
                        Kind = ExcelValueKind.DateTime,
                        DateOnly = IsDateOnly(schemaXml)
                    };

                default:
                    return null;
            }
        }

        private static XElement GetSchemaXml(Field field)
        {
            // Reading an unloaded client property throws, so availability is checked first. A
            // missing or unparsable schema yields null, which the attribute readers below treat as
            // having no attributes.
            if (!field.IsPropertyAvailable(nameof(field.SchemaXml)) || string.IsNullOrEmpty(field.SchemaXml))
            {
                return null;
            }

            try
            {
                return XElement.Parse(field.SchemaXml);
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private static string BuildCurrencyFormat(XElement schema)
        {
            // Decimals=-1 means automatic, so 2 decimal places are used.
            var decimals = GetDecimals(schema);

            // Examples: a missing Decimals gives #,##0.00, 0 gives #,##0, 3 gives #,##0.000, and
            // any negative value other than -1 gives #,##0.
            var currencyDecimals = decimals == -1 ? 2 : decimals;
            var numberFormat = currencyDecimals > 0
                ? "#,##0." + new string('0', currencyDecimals)
                : "#,##0";
            var symbol = GetIsoCurrencySymbol(schema);

            if (!string.IsNullOrEmpty(symbol))
            {
                // The symbol is quoted so that Excel shows it as literal text; with symbol € the
                // format becomes "€"#,##0.00.
                return "\"" + symbol + "\"" + numberFormat;
            }

            return numberFormat;
        }

        private static string BuildNumberFormat(XElement schema)
        {
            var decimals = GetDecimals(schema);

            if (IsPercentage(schema))
            {
                // Percent examples: a Decimals of -1 or none gives 0.00%, 0 gives 0%, and 1 gives
                // 0.0%.
                var percentDecimals = decimals == -1 ? 2 : decimals;
                if (percentDecimals <= 0)
                {
                    return "0%";
                }

                return "0." + new string('0', percentDecimals) + "%";
            }

            // Outside percentages, automatic or zero decimals leave NumberFormat null, while 2
            // gives 0.00 with no thousands separator.
            if (decimals <= 0)
            {
                return null;
            }

            return "0." + new string('0', decimals);
        }

        private static int GetDecimals(XElement schema)
        {
            return GetIntAttribute(schema, "Decimals", -1);
        }

        private static string GetIsoCurrencySymbol(XElement schema)
        {
            // The symbol is the CurrencySymbol of the culture for the schema's LCID, and a
            // missing, non-positive or unknown LCID gives no symbol.
            var lcid = GetIntAttribute(schema, "LCID", 0);
            if (lcid <= 0)
            {
                return null;
            }

            try
            {
                var info = CultureInfo.GetCultureInfo(lcid);
                return info.NumberFormat.CurrencySymbol;
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

        private static bool IsPercentage(XElement schema)
        {
            return ReadBool(schema, "Percentage");
        }

        private static bool IsDateOnly(XElement schema)
        {
            return string.Equals(GetAttributeValue(schema, "Format"), "DateOnly", StringComparison.OrdinalIgnoreCase);
        }

        private static string GetAttributeValue(XElement node, string attributeName)
        {
            if (node == null)
            {
                return null;
            }

            var attribute = node.Attribute(attributeName);
            return attribute?.Value;
        }

        private static bool ReadBool(XElement node, string attributeName)
        {
            var raw = GetAttributeValue(node, attributeName);
            // Any casing of "true" counts as true, and every other value, including a missing
            // attribute, is false.
            return !string.IsNullOrEmpty(raw)
                && (string.Equals(raw, "TRUE", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(raw, "true", StringComparison.Ordinal));
        }

        private static int GetIntAttribute(XElement node, string attributeName, int defaultValue)
        {
            var raw = GetAttributeValue(node, attributeName);
            // Values are parsed as plain integers in invariant culture, and missing or unparsable
            // text falls back to the default.
            if (string.IsNullOrEmpty(raw)
                || !int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
            {
                return defaultValue;
            }

            return parsed;
        }
    }
}
