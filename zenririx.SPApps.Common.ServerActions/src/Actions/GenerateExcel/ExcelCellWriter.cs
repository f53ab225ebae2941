/*
 * Decides whether a replaced tag value can be written to a cell as a typed number, date or boolean
 * instead of text, and writes it if so. TryWriteTypedValue blanks the cell for null or empty
 * values and hands collections back to the caller. ResolveKind then picks the kind from the cell's
 * number format, the per-tag hint or the value's .NET type, and WriteTypedValue converts the value
 * and writes it. Any false result tells the caller to fall back to plain text replacement. The
 * hint dictionary is the only instance state and is only read; the format tables and helpers are
 * static.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ClosedXML.Excel;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>
    /// Schreibt tag-ersetzte Werte typ-erhaltend in die Zielzelle.
    /// Auflösung (Reihenfolge für reine Tag-Zellen, dh. ganzer Wert == Tag):
    ///   1. Text-Format der Template-Zelle
    ///   2. expliziter Lookup-Eintrag (SharePoint-/OData-Spaltentyp)
    ///   3. .NET-Typ des Wertes
    ///   4. sonstiges Zahlenformat der Template-Zelle (date/number)
    /// Parst der Wert nicht, folgt der unveraenderte String-Write (Legacy).
    /// Gemischter Text, Listen und Formelzellen gehen unveraendert ueber den Text-Pfad.
    /// </summary>
    public class ExcelCellWriter
    {
        /// <summary>Eingebaute Excel-Formate, die Datum enthalten.</summary>
        private static readonly HashSet<int> BuiltInDateFormatIds = new HashSet<int>
        {
            14, 15, 16, 17, 18, 19, 20, 21, 22,
            45, 46, 47
        };

        /// <summary>Eingebaute numerische Excel-Formate (Zahl/Waehrung/Prozent).</summary>
        private static readonly HashSet<int> NumberFormatIds = new HashSet<int>
        {
            1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 37, 38, 39, 40, 41, 42, 43, 44, 48
        };

        /// <summary>
        /// Lower bound for dates: earlier DateTime values, or strings that parse to earlier dates,
        /// make conversion fail, so those values take the text path.
        /// </summary>
        private static readonly DateTime MinExcelDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// These are tried against the trimmed text with the invariant culture: ISO-style date and
        /// time, with optional fractional seconds and a trailing Z, or a bare yyyy-MM-dd date.
        /// </summary>
        private static readonly string[] DateTimeFormats = new[]
        {
            "yyyy-MM-ddTHH:mm:ss.FFFFFFFZ", "yyyy-MM-ddTHH:mm:ssZ",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss",
            "yyyy-MM-dd"
        };

        /// <summary>
        /// Maps a tag name to its hint. It is never null, because the constructor replaces a null
        /// argument with an empty dictionary, so lookups need no null check.
        /// </summary>
        private readonly IDictionary<string, ExcelValueTypeHint> valueTypes;

        /// <param name="valueTypes">Tag-Name -> Typ-Hint. <c>null</c> = kein Lookup.</param>
        public ExcelCellWriter(IDictionary<string, ExcelValueTypeHint> valueTypes)
        {
            this.valueTypes = valueTypes ?? new Dictionary<string, ExcelValueTypeHint>();
        }

        /// <summary>
        /// Schreibt den Tag-Wert typ-erhaltend. Liefert <c>false</c> -> Aufrufer faellt auf Text zurueck.
        /// </summary>
        public bool TryWriteTypedValue(IXLCell cell, string tagName, object value)
        {
            // SP-"null" leert die Zelle (Tag-Platzhalter entfernen), wird nie als Text geschrieben
            if (IsNullValue(value))
            {
                // Returning true here means no text replacement follows, so an empty string also
                // removes the placeholder instead of leaving empty text.
                cell.Value = Blank.Value;
                return true;
            }

            // Spezifische Listen/Collections unangetastet ueber den Text-Pfad
            if (!(value is string) && value is IEnumerable)
            {
                return false;
            }

            ExcelValueTypeHint hint;
            // A tag without an entry leaves hint null, which makes ResolveKind skip the lookup
            // step.
            valueTypes.TryGetValue(tagName, out hint);

            ExcelValueKind kind;
            if (!ResolveKind(hint, value, cell, out kind))
            {
                return false;
            }

            // Format vor dem Schreiben sichern: ClosedXML "parst" Datums-/Nummernstrings beim
            // Schreiben und ersetzt Format 0 durch ein Default-Datumsformat -> Rohwert statt .Value lesen.
            bool hadFormat = HasNoNumberFormat(cell.Style.NumberFormat);

            // A Text kind, or a value that cannot be converted, returns false here before anything
            // is written, so the cell still holds the placeholder for the caller's text path.
            if (!WriteTypedValue(cell, kind, hint, value))
            {
                return false;
            }

            // Explizites SPO->Excel-Format nur anwenden, falls der Aufrufer nicht schon ein
            // vorhandenes Zahlenformat der Template-Zelle gesetzt hat (Element-Format geht vor Spalten-Hint).
            if (hadFormat && hint != null && !string.IsNullOrEmpty(hint.NumberFormat))
            {
                // The hint format is applied only when the cell had neither a format ID nor a
                // pattern before the write. For example, a template cell formatted 0.00 keeps that
                // format even when the hint names another one.
                cell.Style.NumberFormat.Format = hint.NumberFormat;
            }

            return true;
        }

        private static bool IsNullValue(object value)
        {
            return value == null || (value is string && string.IsNullOrEmpty((string)value));
        }

        /// <summary>
        /// Order matters: a text-formatted cell wins, then the hint, then the value's own type, and
        /// last a date or number format of the cell. For example, the string "12.5" with no hint in
        /// a cell formatted 0.00 reaches the last step and gets Number; in a cell without a format
        /// the result is false and the value stays text.
        /// </summary>
        private static bool ResolveKind(ExcelValueTypeHint hint, object value, IXLCell cell, out ExcelValueKind kind)
        {
            // Vorhandenes Zahlenformat der Template-Zelle
            ExcelValueKind formatKind;
            bool hasFormatKind = TryKindFromNumberFormat(cell.Style.NumberFormat, out formatKind);
            // WriteTypedValue has no case for Text, so choosing it here always makes the write
            // return false and leaves the caller's text path to run.
            if (hasFormatKind && formatKind == ExcelValueKind.Text)
            {
                // Text-formatierte Zelle behaelt die Text-Darstellung (numerischer Tag-Status/-Wert)
                kind = ExcelValueKind.Text;
                return true;
            }

            // Expliziter Lookup-Eintrag
            if (hint != null)
            {
                // The hint wins over the value's .NET type; a hint whose kind is Text likewise
                // ends in the text path.
                kind = hint.Kind;
                return true;
            }

            // .NET-Typ des Wertes
            if (value is DateTime)
            {
                kind = ExcelValueKind.DateTime;
                return true;
            }

            if (value is bool)
            {
                kind = ExcelValueKind.Boolean;
                return true;
            }

            if (IsNumericType(value))
            {
                kind = ExcelValueKind.Number;
                return true;
            }

            // This is reached only for values of other types, typically strings, and succeeds only
            // when the cell format yielded a kind.
            kind = formatKind;
            return hasFormatKind;
        }

        private static bool WriteTypedValue(IXLCell cell, ExcelValueKind kind, ExcelValueTypeHint hint, object value)
        {
            switch (kind)
            {
                case ExcelValueKind.Number:
                    double number;
                    if (!TryConvertToNumber(value, out number))
                    {
                        return false;
                    }
                    cell.Value = number;
                    return true;

                case ExcelValueKind.DateTime:
                    DateTime dateTime;
                    if (!TryConvertToDateTime(value, out dateTime))
                    {
                        return false;
                    }
                    // A DateOnly hint drops the time part, so a value at 13:45 is written as
                    // midnight of the same day.
                    cell.Value = (hint != null && hint.DateOnly) ? dateTime.Date : dateTime;
                    return true;

                case ExcelValueKind.Boolean:
                    bool boolean;
                    if (!TryConvertToBool(value, out boolean))
                    {
                        return false;
                    }
                    cell.Value = boolean;
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>Leitet den Typ aus einem vorhandenen Zahlenformat ab (custom-Format oder eingebaute ID).</summary>
        private static bool TryKindFromNumberFormat(IXLNumberFormat format, out ExcelValueKind kind)
        {
            kind = ExcelValueKind.Text;
            // When a custom pattern is present it decides alone, and the built-in ID is checked
            // only for an empty pattern. ID 0 with no pattern matches none of the sets and returns
            // false.
            var pattern = format.Format;
            if (!string.IsNullOrEmpty(pattern))
            {
                return TryKindFromFormatPattern(pattern, out kind);
            }

            var formatId = format.NumberFormatId;
            if (BuiltInDateFormatIds.Contains(formatId))
            {
                kind = ExcelValueKind.DateTime;
                return true;
            }

            if (NumberFormatIds.Contains(formatId))
            {
                kind = ExcelValueKind.Number;
                return true;
            }

            if (formatId == 49) // "@" Text
            {
                kind = ExcelValueKind.Text;
                return true;
            }

            return false;
        }

        private static bool TryKindFromFormatPattern(string pattern, out ExcelValueKind kind)
        {
            kind = ExcelValueKind.Text;

            // erster Abschnitt (positives Zahlenformat), Text und [...]-Direktiven entfernen
            var normalized = NormalizeFormatPattern(pattern).Split(';')[0];
            if (normalized.Length == 0)
            {
                return false;
            }

            if (normalized.IndexOf('@') >= 0)
            {
                kind = ExcelValueKind.Text;
                return true;
            }

            // This check runs before the digit check, so a pattern such as hh:mm or dd.mm.yyyy
            // counts as DateTime. A pattern like #,##0.00 has none of these letters and falls
            // through to Number, while "general" matches nothing and returns false.
            if (normalized.IndexOfAny(new[] { 'y', 'm', 'd', 'h', 's' }) >= 0)
            {
                kind = ExcelValueKind.DateTime;
                return true;
            }

            if (normalized.IndexOfAny(new[] { '0', '#', '?' }) >= 0)
            {
                kind = ExcelValueKind.Number;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes quoted literals and bracketed sections together with their delimiters, drops
        /// backslash, fill and padding markers along with the character they apply to, and
        /// lowercases the rest. An unterminated quote or bracket ends the scan. For example,
        /// [Red]0.00"kg" becomes 0.00.
        /// </summary>
        private static string NormalizeFormatPattern(string pattern)
        {
            var sb = new System.Text.StringBuilder(pattern.Length);
            for (int i = 0; i < pattern.Length; i++)
            {
                var c = pattern[i];
                if (c == '"')
                {
                    // i lands on the closing quote and the loop increment steps past it, so no
                    // character of the quoted text is appended.
                    i = pattern.IndexOf('"', i + 1);
                    if (i < 0) { break; }
                    continue;
                }
                if (c == '[')
                {
                    i = pattern.IndexOf(']', i + 1);
                    if (i < 0) { break; }
                    continue;
                }
                if (c == '\\' || c == '*' || c == '_')
                {
                    // The following character is skipped as well, so a pair such as _) contributes
                    // nothing to the result.
                    i++;
                    continue;
                }
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }

        private static bool IsNumericType(object value)
        {
            return value is double || value is float || value is decimal
                || value is int || value is long || value is short;
        }

        /// <summary>
        /// Numeric types convert directly. Strings are parsed with the invariant culture, so a dot
        /// is the decimal separator, and NaN or infinite results are rejected; other types, such as
        /// bool, give false.
        /// </summary>
        private static bool TryConvertToNumber(object value, out double result)
        {
            result = 0;
            if (value is double) { result = (double)value; return true; }
            if (value is float) { result = (float)value; return true; }
            if (value is decimal) { result = (double)(decimal)value; return true; }
            if (value is int) { result = (int)value; return true; }
            if (value is long) { result = (long)value; return true; }
            if (value is short) { result = (short)value; return true; }

            var text = value as string;
            return text != null
                && HasValidThousandsGroups(text)
                && double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result)
                && !double.IsNaN(result) && !double.IsInfinity(result);
        }

        /// <summary>
        /// Text without a comma passes. For example, "1,234.5" passes but "1,5" fails because only
        /// one digit follows the comma; this keeps the invariant-culture parse from reading such a
        /// string as 15.
        /// </summary>
        private static bool HasValidThousandsGroups(string text)
        {
            // Every ',' must be followed by exactly three digits (thousands group).
            for (int i = text.IndexOf(','); i >= 0; i = text.IndexOf(',', i + 1))
            {
                int digits = 0;
                while (i + 1 + digits < text.Length && char.IsDigit(text[i + 1 + digits]))
                {
                    digits++;
                }
                if (digits != 3)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the exact layouts in DateTimeFormats are accepted for strings, so text in any other
        /// layout returns false and stays text.
        /// </summary>
        private static bool TryConvertToDateTime(object value, out DateTime result)
        {
            result = DateTime.MinValue;
            if (value is DateTime)
            {
                result = (DateTime)value;
                return result >= MinExcelDate;
            }

            var text = value as string;
            return text != null
                && DateTime.TryParseExact(text.Trim(), DateTimeFormats, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out result)
                && result >= MinExcelDate;
        }

        private static bool TryConvertToBool(object value, out bool result)
        {
            if (value is bool)
            {
                result = (bool)value;
                return true;
            }

            // A non-string value becomes null here and fails; strings parse as true or false in
            // any letter case.
            return bool.TryParse(value as string, out result);
        }

        private static bool HasNoNumberFormat(IXLNumberFormat format)
        {
            // True only when the cell has neither a built-in ID nor a custom pattern, meaning no
            // number format at all.
            return format.NumberFormatId == 0 && string.IsNullOrEmpty(format.Format);
        }
    }
}
