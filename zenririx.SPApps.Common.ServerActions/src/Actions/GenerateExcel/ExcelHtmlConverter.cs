/*
 * Turns an HTML fragment into formatted text runs for one Excel cell, and collects the hyperlink
 * targets and images it finds along the way. Convert parses the wrapped markup with AngleSharp and
 * walks the body depth-first in ProcessNode. Each element gets a cloned FormatState, which tag
 * rules (ApplyElementFormat) and then inline style declarations (ApplyStyle) change before its
 * children are visited. Text enters the result only through AddRun, while line breaks and
 * separators are appended to the last existing run. The shared lastChar field remembers the final
 * character written, so whitespace trimming and line-break deduplication can see what came before.
 * After the walk, trailing line breaks and runs left empty are removed.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>Ausgabe einer HTML-Konvertierung: formatierte Text-Läufe, Hyperlink-URLs und Bilder.</summary>
    public class ExcelHtmlConversionResult
    {
        /// <summary>
        /// Filled by ExcelHtmlConverter in document order; a run's text can still grow after it is
        /// added, because line breaks and separators are appended to the last run.
        /// </summary>
        private readonly List<ExcelHtmlRun> runs = new List<ExcelHtmlRun>();
        /// <summary>
        /// URLs are added in the order link elements are entered; nothing ties a URL to the runs it
        /// formats.
        /// </summary>
        private readonly List<string> hyperlinkUrls = new List<string>();
        /// <summary>
        /// Images produce no runs, so their position relative to the text is not recorded.
        /// </summary>
        private readonly List<ExcelHtmlImage> images = new List<ExcelHtmlImage>();

        /// <summary>
        /// These getters return the live lists, and the converter adds and removes entries through
        /// them.
        /// </summary>
        public List<ExcelHtmlRun> Runs => runs;
        public List<string> HyperlinkUrls => hyperlinkUrls;
        public List<ExcelHtmlImage> Images => images;

        /// <summary>True wenn mindestens ein Lauf einen Zeilenumbruch enthält → Zelle muss Umbrüche zeigen.</summary>
        public bool HasLineBreaks => Runs.Any(run => run.Text.Contains('\n'));
    }

    /// <summary>
    /// Konvertiert HTML in ClosedXML-Text-Läufe mit Formatierung.
    /// Unterstützt: Fett, Kursiv, Unterstrichen, Durchgestrichen, Farbe, Schriftgröße, Schriftart,
    /// Hoch-/Tiefstellung, Zeilenumbrüche für Blöcke und Listen sowie Bilder.
    /// </summary>
    public partial class ExcelHtmlConverter
    {
        /// <summary>
        /// Written by AddRun and AppendToLastRun with the last character they appended, and read by
        /// AppendText and EnsureLineBreak, which treat the value 0 like a fresh line.
        /// </summary>
        private char lastChar; // Letztes konvertiertes Zeichen (verhindert doppelte Zeilenumbrüche; 0 = Anfang)

        /// <summary>
        /// Convert creates a new converter for each call, so this result and lastChar start empty
        /// for every conversion.
        /// </summary>
        private readonly ExcelHtmlConversionResult result = new ExcelHtmlConversionResult();
        /// <summary>
        /// Used for link elements together with underline; a color declaration in the same
        /// element's style attribute replaces it, because ApplyStyle runs afterwards.
        /// </summary>
        private static readonly XLColor LinkColor = XLColor.FromHtml(e.qx(-1712618619)); // Link-Farbe

        // Block-Elemente: davor und danach wird ein Zeilenumbruch sichergestellt
        private static readonly HashSet<string> BlockElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            e.qx(-1712618569),
            e.qx(-1712618577),
            e.qx(-1712618587),
            e.qx(-1712618542),
            e.qx(-1712618549),
            e.qx(-1712618560),
            e.qx(-1712618503),
            e.qx(-1712618506),
            e.qx(-1712618513),
            e.qx(-1712618524),
            e.qx(-1712619491),
            e.qx(-1712619510),
            e.qx(-1712587848),
            e.qx(-1712619514),
            e.qx(-1712619465),
            e.qx(-1712619475),
            e.qx(-1712619430),
            e.qx(-1712619436),
            e.qx(-1712619450),
            e.qx(-1712619405)
        };

        // Elemente, deren Inhalt komplett auszulassen ist
        private static readonly HashSet<string> SkippedElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            e.qx(-1712619412),
            e.qx(-1712587855),
            e.qx(-1712619367),
            e.qx(-1712588927)
        };

        // Elemente mit fester Schriftgröße (werden zusätzlich fett dargestellt)
        private static readonly Dictionary<string, double> HeadingFontSizes = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            [e.qx(-1712618587)] = 18,
            [e.qx(-1712618542)] = 16,
            [e.qx(-1712618549)] = 14,
            [e.qx(-1712618560)] = 12,
            [e.qx(-1712618503)] = 11,
            [e.qx(-1712618506)] = 10
        };

        /// <summary>
        /// Indexed by the font element's size attribute minus one, e.g. size 3 → FontSizes[2] = 12;
        /// values outside 1–7 leave the inherited size.
        /// </summary>
        private static readonly double[] FontSizes = { 7.5, 10, 12, 13.5, 18, 24, 36 }; // HTML-Fontgrößen 1-7

        /// <summary>Konvertiert HTML in formatierte Text-Läufe.</summary>
        public static ExcelHtmlConversionResult Convert(string html)
        {
            var converter = new ExcelHtmlConverter();
            // The markup is wrapped in fixed strings before parsing, and only doc.Body is walked
            // afterwards, so content the parser places outside the body is not converted.
            var doc = new HtmlParser().ParseDocument(e.qx(-1712619372) + html + e.qx(-1712619333));
            // The walk starts from a fresh FormatState; nested elements receive clones derived
            // from it.
            converter.ProcessNode(doc.Body, new FormatState());
            // Must come after the walk, because a closing block calls EnsureLineBreak and leaves a
            // trailing newline on the last run.
            converter.TrimTrailingLineBreaks();
            return converter.result;
        }

        /// <summary>
        /// Order per element: leading block break, tag formatting, style formatting, list marker,
        /// sibling separator, children, trailing block break; since style comes after tag rules,
        /// style declarations win when both set the same property.
        /// </summary>
        private void ProcessNode(INode node, FormatState format)
        {
            if (node is IText text)
            {
                AppendText(text.Data, format);
                return;
            }

            // Nodes that are neither text nor element contribute only through their children,
            // which inherit the same format unchanged.
            if (!(node is IElement element))
            {
                foreach (var child in node.ChildNodes)
                {
                    ProcessNode(child, format);
                }

                return;
            }

            string tagName = element.LocalName;

            // A skipped element contributes no text, no line break and no image for its whole
            // subtree.
            if (SkippedElements.Contains(tagName))
            {
                return; // Inhalt komplett auslassen
            }

            // Unlike EnsureLineBreak, this appends a newline whatever lastChar is, so consecutive
            // ones produce blank lines; before the first run exists nothing is added.
            if (tagName == e.qx(-1712619348))
            {
                AppendLineBreak();
                return;
            }

            // This tag only adds an entry to Images; its children are not visited.
            if (tagName == e.qx(-1712619355))
            {
                AddImage(element);
                return;
            }

            bool isBlock = BlockElements.Contains(tagName);
            if (isBlock)
            {
                EnsureLineBreak(format); // Umbruch vor dem Block, sofern nicht bereits am Zeilenanfang
            }

            // All changes below go to the clone and reach only the children, while the closing
            // EnsureLineBreak receives the parent's format.
            FormatState childFormat = format.Clone();
            ApplyElementFormat(tagName, element, childFormat);
            ApplyStyle(element.GetAttribute(e.qx(-1712587855)), childFormat);
            // The marker is added after tag and style formatting, so it uses the item's own font
            // settings, and before the children, so it precedes the item text.
            if (tagName == e.qx(-1712618513))
            {
                AddListMarker(element, childFormat);
            }

            // For these two tags a separator is appended to the last run only if an element
            // sibling comes before, so the first of a row gets none.
            if (tagName == e.qx(-1712619309) || tagName == e.qx(-1712619320))
            {
                if (element.PreviousElementSibling != null)
                {
                    AppendToLastRun(e.qx(-1712619327));
                }
            }

            foreach (var child in element.ChildNodes)
            {
                ProcessNode(child, childFormat);
            }

            // If the block's content already ended in a newline, the check in EnsureLineBreak adds
            // nothing, so nested blocks closing together yield a single break.
            if (isBlock)
            {
                EnsureLineBreak(format); // Umbruch nach dem Block
            }
        }

        /// <summary>
        /// An image without a non-blank source is dropped; the source is trimmed, and width and
        /// height are parsed independently, so either may be null.
        /// </summary>
        private void AddImage(IElement element)
        {
            string source = element.GetAttribute(e.qx(-1712589699));
            if (string.IsNullOrWhiteSpace(source))
            {
                return;
            }

            result.Images.Add(new ExcelHtmlImage { Src = source.Trim(), Width = ParseDimension(element, e.qx(-1712589695)), Height = ParseDimension(element, e.qx(-1712589635)) });
        }

        /// <summary>
        /// The attribute with the given name is read first; if it is blank, a regex built around
        /// the name is run over the style attribute, and its first group is used.
        /// </summary>
        private static double? ParseDimension(IElement element, string name)
        {
            string value = element.GetAttribute(name);
            if (string.IsNullOrWhiteSpace(value))
            {
                // Ersatzweise aus dem Style-Attribut lesen
                var match = Regex.Match(element.GetAttribute(e.qx(-1712587855)) ?? string.Empty, e.qx(-1712619271) + name + e.qx(-1712619282), RegexOptions.IgnoreCase);
                value = match.Success ? match.Groups[1].Value : null;
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            value = value.Trim();
            // Cuts exactly two characters, the length of the suffix tested here, which is matched
            // case-insensitively.
            if (value.EndsWith(e.qx(-1712594510), StringComparison.OrdinalIgnoreCase))
            {
                value = value.Substring(0, value.Length - 2);
            }

            // Invariant culture makes a dot the decimal separator, e.g. "12.5" → 12.5; "0",
            // negative or unparseable values give null.
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var size) && size > 0)
            {
                return size;
            }

            return null;
        }

        /// <summary>
        /// Every list ancestor counts, however far up it is; depth 1 gets no indent, and depth 3
        /// gets (3 − 1) × 4 = 8 spaces.
        /// </summary>
        private void AddListMarker(IElement item, FormatState format)
        {
            // Listen können beliebig verschachtelt sein → Zahl der Listen-Eltern zählen
            int depth = 0;
            for (var parent = item.ParentElement; parent != null; parent = parent.ParentElement)
            {
                if (parent.LocalName == e.qx(-1712618524) || parent.LocalName == e.qx(-1712619491))
                {
                    depth++;
                }
            }

            string indent = depth > 1 ? new string(' ', (depth - 1) * 4) : string.Empty; // 4 Leerzeichen je Verschachtelungsebene
            // Only the direct parent decides between number and bullet. The number is 1 plus the
            // preceding siblings that carry the item tag, so other sibling elements don't shift
            // it, e.g. the third item → 3.
            if (item.ParentElement != null && item.ParentElement.LocalName == e.qx(-1712619491)) // nummerierte Liste
            {
                int number = 1;
                var sibling = item.PreviousElementSibling;
                while (sibling != null) // Position nur innerhalb der Liste zählen
                {
                    if (sibling.LocalName == e.qx(-1712618513))
                    {
                        number++;
                    }

                    sibling = sibling.PreviousElementSibling;
                }

                // AppendLiteral keeps the indent spaces, which AppendText would trim at a line
                // start.
                AppendLiteral(indent + number.ToString(CultureInfo.InvariantCulture) + e.qx(-1712605732), format);
            }
            else // Aufzaehlungszeichen
            {
                AppendLiteral(indent + e.qx(-1712619245), format);
            }
        }

        /// <summary>
        /// Only the first matching branch applies, so an element sets one group of properties; the
        /// heading lookup is tried last.
        /// </summary>
        private void ApplyElementFormat(string tagName, IElement element, FormatState format)
        {
            if (tagName == "b" || tagName == e.qx(-1712619250))
            {
                format.Bold = true;
            }
            else if (tagName == "i" || tagName == e.qx(-1712594530))
            {
                format.Italic = true;
            }
            else if (tagName == "u" || tagName == e.qx(-1712619212))
            {
                format.Underline = true;
            }
            else if (tagName == "s" || tagName == e.qx(-1712619205) || tagName == e.qx(-1712619230))
            {
                format.Strikethrough = true;
            }
            else if (tagName == e.qx(-1712619176))
            {
                format.VerticalAlignment = XLFontVerticalTextAlignmentValues.Subscript;
            }
            else if (tagName == e.qx(-1712619178))
            {
                format.VerticalAlignment = XLFontVerticalTextAlignmentValues.Superscript;
            }
            else if (tagName == "a")
            {
                format.Underline = true; // Unterstreichung
                format.FontColor = LinkColor; // Farbe
                string href = element.GetAttribute(e.qx(-1712589606));
                if (!string.IsNullOrEmpty(href))
                {
                    // The URL is recorded as soon as the element is entered, even if the link
                    // contains no text.
                    this.result.HyperlinkUrls.Add(href);
                }
            }
            else if (tagName == e.qx(-1712598465))
            {
                XLColor color = ParseColor(element.GetAttribute(e.qx(-1712599562)));
                // ParseColor returns null for a missing or unrecognized color, which keeps the
                // inherited color.
                if (color != (XLColor)null)
                {
                    format.FontColor = color;
                }

                // e.g. size "3" → 12, while "0", "8" or non-numeric values keep the inherited
                // size.
                if (int.TryParse(element.GetAttribute(e.qx(-1712588827)), out int size) && size >= 1 && size <= FontSizes.Length)
                {
                    format.FontSize = FontSizes[size - 1];
                }

                string face = element.GetAttribute(e.qx(-1712589808));
                if (!string.IsNullOrEmpty(face))
                {
                    // Only the first name of a comma list is kept, with quotes removed: "'My
                    // Font', serif" → My Font.
                    format.FontName = face.Split(',')[0].Trim().Trim('\'', '"');
                }
            }
            else if (HeadingFontSizes.TryGetValue(tagName, out double headingSize))
            {
                // These heading keys are also in BlockElements, so headings additionally get line
                // breaks before and after.
                format.Bold = true; // Überschriften-Fettdruck
                format.FontSize = headingSize;
            }
        }

        /// <summary>
        /// Splits on ';' and then at each declaration's first ':'; declarations with no property
        /// name or an empty value are skipped. Names are lower-cased and values trimmed, and a
        /// later declaration for the same property overrides an earlier one.
        /// </summary>
        private void ApplyStyle(string style, FormatState format)
        {
            if (string.IsNullOrEmpty(style))
            {
                return;
            }

            string[] declarations = style.Split(';');
            foreach (string declaration in declarations)
            {
                int colon = declaration.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }

                string property = declaration.Substring(0, colon).Trim().ToLowerInvariant();
                string value = declaration.Substring(colon + 1).Trim();
                if (value.Length == 0)
                {
                    continue;
                }

                if (property == e.qx(-1712599562))
                {
                    XLColor color = ParseColor(value);
                    if (color != (XLColor)null)
                    {
                        format.FontColor = color;
                    }
                }
                else if (property == e.qx(-1712619188))
                {
                    // Numeric weights of 600 or more bold the text, e.g. 700 bolds and 500 keeps
                    // the inherited weight; two keywords also bold, and the reset keyword removes
                    // bold.
                    if (value.Equals(e.qx(-1712594702), StringComparison.OrdinalIgnoreCase) || value.Equals(e.qx(-1712594711), StringComparison.OrdinalIgnoreCase) || (int.TryParse(value, out int weight) && weight >= 600))
                    {
                        format.Bold = true;
                    }
                    else if (value.Equals(e.qx(-1712594772), StringComparison.OrdinalIgnoreCase))
                    {
                        format.Bold = false;
                    }
                }
                else if (property == e.qx(-1712619168))
                {
                    // Prefix matching, so any value that begins with one of these keywords counts
                    // as italic.
                    if (value.StartsWith(e.qx(-1712594727), StringComparison.OrdinalIgnoreCase) || value.StartsWith(e.qx(-1712594742), StringComparison.OrdinalIgnoreCase))
                    {
                        format.Italic = true;
                    }
                    else if (value.Equals(e.qx(-1712594772), StringComparison.OrdinalIgnoreCase))
                    {
                        format.Italic = false;
                    }
                }
                else if (property == e.qx(-1712598507) || property == e.qx(-1712619119))
                {
                    // Substring tests let one value set both underline and strikethrough; only an
                    // exact match of the reset keyword clears both.
                    if (value.IndexOf(e.qx(-1712594469), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        format.Underline = true;
                    }

                    if (value.IndexOf(e.qx(-1712594485), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        format.Strikethrough = true;
                    }

                    if (value.Equals(e.qx(-1712594612), StringComparison.OrdinalIgnoreCase))
                    {
                        format.Underline = false;
                        format.Strikethrough = false;
                    }
                }
                else if (property == e.qx(-1712619076))
                {
                    // An unparseable size is skipped, which keeps the inherited size, and the
                    // remaining declarations are still processed.
                    double? size = ParseFontSize(value);
                    if (!size.HasValue)
                    {
                        continue;
                    }

                    format.FontSize = size;
                }
                else if (property == e.qx(-1712619150))
                {
                    // erste gelistete Schriftart übernehmen
                    format.FontName = value.Split(',')[0].Trim().Trim('\'', '"');
                }
            }
        }

        /// <summary>
        /// A three-number pattern is tried first, and each component is clamped to 255, e.g.
        /// 300,0,0 → 255,0,0; anything else goes to FromHtml, and any exception there becomes null.
        /// </summary>
        private static XLColor ParseColor(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            value = value.Trim();
            var match = Regex.Match(value, e.qx(-1712619092), RegexOptions.IgnoreCase);
            if (match.Success)
            {
                int red = Math.Min(255, int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture));
                int green = Math.Min(255, int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
                int blue = Math.Min(255, int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture));
                return XLColor.FromArgb(red, green, blue);
            }

            try
            {
                return XLColor.FromHtml(value); // CSS-Farbnamen akzeptiert FromHtml
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Group 1 holds the number and group 2 the unit; when the unit equals the suffix
        /// ParseDimension strips, the size is scaled by 0.75 (16 → 12), otherwise the number is
        /// used as is, and no match gives null.
        /// </summary>
        private static double? ParseFontSize(string value)
        {
            var match = Regex.Match(value, e.qx(-1712619022), RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                return default(double?);
            }

            double size = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            return match.Groups[2].Value.Equals(e.qx(-1712594510), StringComparison.OrdinalIgnoreCase) ? size * 0.75 : size;
        }

        private void AppendText(string text, FormatState format)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Whitespace is normalized by a regex replacement before the leading-space check.
            string normalized = Regex.Replace(text, e.qx(-1712617968), e.qx(-1712590131));
            // e.g. after "a\n" from a closed block, the text "  b" becomes "b"; a text node of
            // only whitespace at a line start produces no run and leaves lastChar unchanged.
            if (lastChar == '\n' || lastChar == 0 || lastChar == ' ' || lastChar == '\t') normalized = normalized.TrimStart(); // Führende Leerzeichen am Zeilenanfang bzw. nach Leerraum verwerfen
            if (normalized.Length == 0)
            {
                return;
            }

            AddRun(normalized, format);
        }

        /// <summary>
        /// Used for list markers, which need their spaces kept, so it skips normalization and
        /// trimming.
        /// </summary>
        private void AppendLiteral(string text, FormatState format)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            AddRun(text, format);
        }

        private void AppendLineBreak()
        {
            // Appended text takes on the last run's formatting, not that of the current element.
            AppendToLastRun(e.qx(-1712618869));
        }

        private void EnsureLineBreak(FormatState format)
        {
            if (lastChar == '\n' || lastChar == 0) // Bereits am neuen Zeilenanfang
            {
                return;
            }

            AppendToLastRun(e.qx(-1712618869));
        }

        /// <summary>
        /// Breaks and separators written before any run exists are lost, so leading break elements
        /// produce nothing.
        /// </summary>
        private void AppendToLastRun(string text)
        {
            if (result.Runs.Count == 0) // Vor dem ersten Lauf wird nichts angehängt
            {
                return;
            }

            result.Runs[result.Runs.Count - 1].Text += text;
            lastChar = text[text.Length - 1];
        }

        private void AddRun(string text, FormatState format)
        {
            result.Runs.Add(new ExcelHtmlRun
            {
                Text = text,
                Bold = format.Bold,
                Italic = format.Italic,
                Underline = format.Underline,
                Strikethrough = format.Strikethrough,
                FontColor = format.FontColor,
                FontSize = format.FontSize,
                FontName = format.FontName,
                VerticalAlignment = format.VerticalAlignment
            });
            // Keeps lastChar in step with the end of the output for later trimming and break
            // checks.
            lastChar = text[text.Length - 1];
        }

        /// <summary>
        /// e.g. runs "A\n" and "\n": the second becomes empty and is removed, then the first
        /// becomes "A"; only '\n' is stripped, so trailing spaces stay.
        /// </summary>
        private void TrimTrailingLineBreaks()
        {
            var runs = result.Runs;
            while (runs.Count > 0)
            {
                var lastRun = runs[runs.Count - 1];
                lastRun.Text = lastRun.Text.TrimEnd('\n'); // Zeilenumbrüche am Ende abschneiden, leere Läufe am Ende entfernen
                if (lastRun.Text.Length != 0)
                {
                    break;
                }

                runs.RemoveAt(runs.Count - 1);
            }
        }


        private sealed partial class FormatState
        {
            /// <summary>
            /// The eight values AddRun copies onto each run; ProcessNode applies its changes to the
            /// instance returned by Clone, not to the one it received.
            /// </summary>
            private bool bold;
            private bool italic;
            private bool underline;
            private bool strikethrough;
            private XLColor fontColor;
            /// <summary>
            /// Set from FontSizes, the heading table or ParseFontSize.
            /// </summary>
            private double? fontSize;
            private string fontName;
            private XLFontVerticalTextAlignmentValues verticalAlignment;
        }
    }

    /// <summary>Ein HTML-Bild für die Excel-Zelle: Quelle und optionale Maße.</summary>
    public class ExcelHtmlImage
    {
        /// <summary>
        /// AddImage stores the trimmed source; Width and Height come from ParseDimension and are
        /// null when a size is absent or not positive.
        /// </summary>
        private string src;
        private double? width;
        private double? height;

        public string Src {get => src; set => src = value;}
        public double? Width {get => width; set => width = value;}
        public double? Height {get => height; set => height = value;}
    }
}
