/*
 * Turns an HTML fragment into what a worksheet cell can hold: a list of text runs, each with its
 * own font settings, plus the link targets and images found along the way. Convert parses the
 * fragment with AngleSharp and walks the tree depth first. Each element gets a copy of its
 * parent's FormattingState, changed first by its tag and then by its inline style, and text nodes
 * become runs that snapshot that state. Line breaks and cell tabs are appended to the last run.
 * _lastChar drives whitespace collapsing and prevents doubled line starts. Each call uses a fresh
 * instance, because the result and _lastChar only accumulate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using ClosedXML.Excel;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class ExcelHtmlConverter
    {
        /// <summary>
        /// Font color of hyperlinks.
        /// </summary>
        private static readonly XLColor LinkColor = XLColor.FromHtml("#0162b1");

        /// <summary>
        /// Block-level elements that start and end on their own line.
        /// </summary>
        private static readonly HashSet<string> BlockElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "ul", "ol", "tr", "table", "blockquote", "pre", "figure", "figcaption", "section", "article", "header"
        };

        /// <summary>
        /// Elements with no counterpart in a flat worksheet cell - their content is dropped.
        /// </summary>
        private static readonly HashSet<string> DroppedElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "style", "script", "head", "title"
        };

        /// <summary>
        /// Heading elements to point sizes.
        /// </summary>
        private static readonly Dictionary<string, double> NamedFontSizes = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { "h1", 18 },
            { "h2", 16 },
            { "h3", 14 },
            { "h4", 12 },
            { "h5", 11 },
            { "h6", 10 }
        };

        /// <summary>
        /// HTML size=1..7 (font element) to point size mapping.
        /// </summary>
        private static readonly double[] HtmlSizeToPoints = { 7.5, 10, 12, 13.5, 18, 24, 36 };

        /// <summary>
        /// Filled during a single traversal and returned by Convert; it is never reset.
        /// </summary>
        private readonly ExcelHtmlConversionResult _result = new ExcelHtmlConversionResult();
        /// <summary>
        /// The last character written to any run. The default '\0' means nothing has been written
        /// yet, which counts as the start of a line.
        /// </summary>
        private char _lastChar;

        /// <summary>
        /// Converts an HTML content control fragment into formatted text runs and hyperlink targets.
        /// </summary>
        public static ExcelHtmlConversionResult Convert(string html)
        {
            var converter = new ExcelHtmlConverter();
            // Wrapping the fragment in a div puts its content under one block element. The newline
            // that div adds at its end is removed again by TrimFinalLineBreaks.
            var document = new HtmlParser().ParseDocument("<div>" + html + "</div>");
            // The walk starts at body with a default state: not bold, italic, underlined or struck
            // through, and with null color, size and font name for any text outside markup.
            converter.VisitHtml(document.Body, new ExcelHtmlConverter.FormattingState());
            converter.TrimFinalLineBreaks();
            return converter._result;
        }

        private void VisitHtml(INode node, ExcelHtmlConverter.FormattingState state)
        {
            if (node is IText text)
            {
                AddText(text.Data, state);
                return;
            }

            // Non-element nodes, such as the document itself, only pass their parent's state on to
            // their children.
            if (!(node is IElement element))
            {
                foreach (INode child in node.ChildNodes)
                {
                    VisitHtml(child, state);
                }
                return;
            }

            string name = element.LocalName;

            // Content without an Excel counterpart is dropped entirely.
            if (DroppedElements.Contains(name))
            {
                return;
            }

            // Unlike a block boundary, br always adds a newline, so <br><br> produces an empty
            // line. Before the first run it is dropped, because AppendText needs a run to append
            // to.
            if (name == "br")
            {
                AddLineBreak();
                return;
            }

            // Images produce no run; they are only collected in the result.
            if (name == "img")
            {
                AddImage(element);
                return;
            }

            // A block starts on a new line and, after its children, ends the line, so "a<p>b</p>c"
            // puts a, b and c on three lines. Nested blocks don't double the break, because
            // StartLine skips when the last character already is a newline.
            bool isBlockElement = BlockElements.Contains(name);
            if (isBlockElement)
            {
                StartLine(state);
            }

            // Children get a copy of the state, so formatting set here doesn't leak to siblings or
            // to text after the closing tag, which keeps using the parent's state.
            var childState = state.Clone();

            // The tag is applied before the style attribute, so the style wins: <b
            // style="font-weight:normal"> is not bold.
            ApplyTag(name, element, childState);
            ApplyStyle(element.GetAttribute("style"), childState);

            // The marker is added after the style is applied, so it takes the item's own
            // formatting.
            if (name == "li")
            {
                AddListItemPrefix(element, childState);
            }

            // Adjacent table cells are separated within the same line.
            if (name == "td" || name == "th")
            {
                // The tab goes onto the previous run and sets _lastChar, so leading whitespace in
                // the next cell is trimmed. The first cell of a row gets no tab, and rows are
                // split because tr is a block element.
                if (element.PreviousElementSibling != null)
                {
                    AppendText("\t");
                }
            }

            foreach (INode child in node.ChildNodes)
            {
                VisitHtml(child, childState);
            }

            if (isBlockElement)
            {
                StartLine(state);
            }
        }

        private void AddImage(IElement element)
        {
            // Images without a src are skipped. The src is kept as written apart from trimming,
            // and a dimension is only set when the tag declares it.
            string src = element.GetAttribute("src");
            if (string.IsNullOrWhiteSpace(src))
            {
                return;
            }

            _result.Images.Add(new ExcelHtmlImage
            {
                Src = src.Trim(),
                Width = ParseSizeAttribute(element, "width"),
                Height = ParseSizeAttribute(element, "height")
            });
        }

        /// <summary>
        /// Reads an image dimension from its width=/height= attribute or the inline style,
        /// dropping a trailing px. Null when the dimension is not set explicitly.
        /// </summary>
        private static double? ParseSizeAttribute(IElement element, string name)
        {
            string raw = element.GetAttribute(name);
            if (string.IsNullOrWhiteSpace(raw))
            {
                // Falls back to the style attribute. The match must start the style or follow a
                // semicolon, so "max-width: 50px" is not read as width. For example, style="width:
                // 120px; height:80" gives 120 and 80.
                var match = Regex.Match(element.GetAttribute("style") ?? string.Empty, @"(?:^|;)\s*" + name + @"\s*:\s*([0-9]+(?:\.[0-9]+)?)\s*(px)?", RegexOptions.IgnoreCase);
                raw = match.Success ? match.Groups[1].Value : null;
            }
            if (string.IsNullOrWhiteSpace(raw))
            {
                return null;
            }
            raw = raw.Trim();
            // Only an attribute value can still end in px here, because the regex group never
            // includes the unit; "100px" gives 100. Values such as "50%", zero or negative numbers
            // yield null.
            if (raw.EndsWith("px", StringComparison.OrdinalIgnoreCase))
            {
                raw = raw.Substring(0, raw.Length - 2);
            }
            return double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out double size) && size > 0
                ? size
                : (double?)null;
        }

        private void AddListItemPrefix(IElement element, ExcelHtmlConverter.FormattingState state)
        {
            // depth counts every ul or ol above the item, not only its direct parent. Each level
            // after the first adds four spaces.
            int depth = 0;
            IElement ancestor;
            for (ancestor = element.ParentElement; ancestor != null; ancestor = ancestor.ParentElement)
            {
                if (ancestor.LocalName == "ul" || ancestor.LocalName == "ol")
                {
                    depth++;
                }
            }
            string indent = depth > 1 ? new string(' ', (depth - 1) * 4) : string.Empty;
            // Numbering applies only when the direct parent is ol. The position is one plus the
            // number of li siblings before this item, so it always counts from 1. Example: the
            // second item of an ol nested inside a ul gets four spaces and "2. ".
            if (element.ParentElement != null && element.ParentElement.LocalName == "ol")
            {
                int position = 1;
                for (var previous = element.PreviousElementSibling; previous != null; previous = previous.PreviousElementSibling)
                {
                    if (previous.LocalName == "li")
                    {
                        position++;
                    }
                }
                // Literal text keeps the indent spaces, which AddText would collapse or trim after
                // the line break.
                AddLiteralText(indent + position.ToString(CultureInfo.InvariantCulture) + ". ", state);
                return;
            }
            AddLiteralText(indent + "\u2022 ", state);
        }

        /// <summary>
        /// Maps the semantic HTML elements to their Excel character properties.
        /// Elements without such a counterpart (div, span, ...) only mark
        /// structure and carry no properties of their own.
        /// </summary>
        private void ApplyTag(string name, IElement element, ExcelHtmlConverter.FormattingState state)
        {
            switch (name)
            {
                case "b":
                case "strong":
                    state.SetBold(true);
                    break;
                case "i":
                case "em":
                    state.SetItalic(true);
                    break;
                case "u":
                case "ins":
                    state.SetUnderline(true);
                    break;
                case "s":
                case "strike":
                case "del":
                    state.SetStrikethrough(true);
                    break;
                case "sub":
                    state.SetVerticalAlignment(XLFontVerticalTextAlignmentValues.Subscript);
                    break;
                case "sup":
                    state.SetVerticalAlignment(XLFontVerticalTextAlignmentValues.Superscript);
                    break;
                // A link gets the link look. Its href is recorded in document order, separately
                // from the runs. An empty or missing href is not recorded, so the list can be
                // shorter than the number of links.
                case "a":
                    state.SetUnderline(true);
                    state.SetFontColor(LinkColor);
                    string href = element.GetAttribute("href");
                    if (!string.IsNullOrEmpty(href))
                    {
                        _result.HyperlinkUrls.Add(href);
                    }
                    break;
                case "font":
                    XLColor colorAttribute = ParseColor(element.GetAttribute("color"));
                    if (colorAttribute != null)
                    {
                        state.SetFontColor(colorAttribute);
                    }
                    // Only sizes 1 to 7 map through HtmlSizeToPoints, so size=3 gives 12 pt. Other
                    // numbers and non-numeric text leave the size unchanged.
                    if (int.TryParse(element.GetAttribute("size"), out int htmlSize) && htmlSize >= 1 && htmlSize <= HtmlSizeToPoints.Length)
                    {
                        state.SetFontSize(HtmlSizeToPoints[htmlSize - 1]);
                    }
                    string faceAttribute = element.GetAttribute("face");
                    if (!string.IsNullOrEmpty(faceAttribute))
                    {
                        // Only the first name in a comma list is kept, with quotes removed:
                        // "'Arial', sans-serif" gives Arial.
                        state.SetFontName(faceAttribute.Split(',')[0].Trim().Trim('\'', '\"'));
                    }
                    break;
                default:
                    // Headings h1 to h6 become bold with a fixed size. Tags not handled above,
                    // such as div or span, change nothing.
                    if (NamedFontSizes.TryGetValue(name, out double namedSize))
                    {
                        state.SetBold(true);
                        state.SetFontSize(namedSize);
                    }
                    break;
            }
        }

        private void ApplyStyle(string style, ExcelHtmlConverter.FormattingState state)
        {
            if (string.IsNullOrEmpty(style))
            {
                return;
            }

            // Declarations apply in order, so a later one overrides an earlier one for the same
            // property. Declarations with nothing before the colon or no value are skipped, and
            // unknown properties are ignored.
            foreach (string declaration in style.Split(';'))
            {
                int colonIndex = declaration.IndexOf(':');
                if (colonIndex <= 0)
                {
                    continue;
                }

                string property = declaration.Substring(0, colonIndex).Trim().ToLowerInvariant();
                string value = declaration.Substring(colonIndex + 1).Trim();
                if (value.Length == 0)
                {
                    continue;
                }

                switch (property)
                {
                    case "color":
                        XLColor color = ParseColor(value);
                        if (color != null)
                        {
                            state.SetFontColor(color);
                        }
                        break;
                    case "font-weight":
                        // Numeric weights of 600 and above count as bold, and "normal" switches
                        // bold off. Other values, such as "lighter" or 400, keep the inherited
                        // setting.
                        if (value.Equals("bold", StringComparison.OrdinalIgnoreCase) ||
                            value.Equals("bolder", StringComparison.OrdinalIgnoreCase) ||
                            (int.TryParse(value, out int weight) && weight >= 600))
                        {
                            state.SetBold(true);
                        }
                        else if (value.Equals("normal", StringComparison.OrdinalIgnoreCase))
                        {
                            state.SetBold(false);
                        }
                        break;
                    case "font-style":
                        if (value.StartsWith("italic", StringComparison.OrdinalIgnoreCase) ||
                            value.StartsWith("oblique", StringComparison.OrdinalIgnoreCase))
                        {
                            state.SetItalic(true);
                        }
                        else if (value.Equals("normal", StringComparison.OrdinalIgnoreCase))
                        {
                            state.SetItalic(false);
                        }
                        break;
                    case "text-decoration":
                    case "text-decoration-line":
                        if (value.IndexOf("underline", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            state.SetUnderline(true);
                        }
                        if (value.IndexOf("line-through", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            state.SetStrikethrough(true);
                        }
                        // "none" clears both flags. A value naming both lines, such as "underline
                        // line-through", sets both.
                        if (value.Equals("none", StringComparison.OrdinalIgnoreCase))
                        {
                            state.SetUnderline(false);
                            state.SetStrikethrough(false);
                        }
                        break;
                    case "font-size":
                        // The current size already includes any size set by the tag, so an h1 with
                        // font-size:50% gets half of 18 pt, which is 9 pt.
                        double? size = ParseFontSize(value, state.FontSize);
                        if (size != null)
                        {
                            state.SetFontSize(size);
                        }
                        break;
                    case "font-family":
                        // The first font in the list is used.
                        state.SetFontName(value.Split(',')[0].Trim().Trim('\'', '\"'));
                        break;
                }
            }
        }

        /// <summary>
        /// Parses a CSS color value - a hex color, an rgb(r, g, b) function or a named CSS color.
        /// Returns null when the value is not a recognized color.
        /// </summary>
        private static XLColor ParseColor(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            value = value.Trim();
            // Only the first three channels are read, so an alpha value is ignored. Numbers above
            // 255 still match the regex and are clamped to 255.
            var rgbMatch = Regex.Match(value, @"^rgba?\(\s*(\d{1,3})\s*,\s*(\d{1,3})\s*,\s*(\d{1,3})", RegexOptions.IgnoreCase);
            // Example: rgba(10, 20, 30, 0.5) gives the color 10, 20, 30.
            if (rgbMatch.Success)
            {
                return XLColor.FromArgb(
                    Math.Min(255, int.Parse(rgbMatch.Groups[1].Value, CultureInfo.InvariantCulture)),
                    Math.Min(255, int.Parse(rgbMatch.Groups[2].Value, CultureInfo.InvariantCulture)),
                    Math.Min(255, int.Parse(rgbMatch.Groups[3].Value, CultureInfo.InvariantCulture)));
            }

            try
            {
                // Anything else goes to XLColor.FromHtml. Any exception it throws is treated as
                // "not a color" and yields null.
                return XLColor.FromHtml(value);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a CSS font-size value into Excel font size units (points).
        /// px values are converted, em and % scale the inherited size, rem the default size,
        /// and all other values are taken as points.
        /// Returns null when the value cannot be interpreted.
        /// </summary>
        private static double? ParseFontSize(string size, double? inheritedSize)
        {
            // The pattern is anchored only at the start and allows no sign, so "12pt !important"
            // reads as 12, while "-2px" and keywords such as "large" give null.
            var match = Regex.Match(size, @"^([0-9]*\.?[0-9]+)(px|pt|r?em|%)?", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                return null;
            }

            double value = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            string unit = match.Groups[2].Value.ToLowerInvariant();
            // Text with no size of its own has the workbook's default font size.
            double defaultSize = XLWorkbook.DefaultStyle.Font.FontSize;
            // 16px becomes 12 pt; 1.5em or 150% of an inherited 10 pt become 15 pt.
            switch (unit)
            {
                case "px":
                    return value * 0.75; // 96 px per inch, 72 points per inch
                case "em":
                    return value * (inheritedSize ?? defaultSize);
                case "rem":
                    return value * defaultSize;
                case "%":
                    return value / 100 * (inheritedSize ?? defaultSize);
                default:
                    // Plain numbers and pt values are used as points unchanged.
                    return value;
            }
        }

        /// <summary>
        /// Adds a text run with the current style, collapsing whitespace.
        /// </summary>
        private void AddText(string text, ExcelHtmlConverter.FormattingState state)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // HTML collapses runs of whitespace (including newlines) into a single
            // space. A space after a newline would survive as an indent, since
            // WrapText keeps the leading spaces of a continuation line.
            string collapsed = Regex.Replace(text, @"[ \t\r\n]+", " ");
            // Leading whitespace is dropped at the very start, after a line break, after a space
            // and after a cell tab. This keeps a single space between words split across text
            // nodes and means a line never starts with a space. Trailing spaces stay.
            if ((_lastChar == '\n' || _lastChar == 0 || _lastChar == ' ' || _lastChar == '\t') && collapsed.Length > 0)
            {
                collapsed = collapsed.TrimStart();
            }
            // A whitespace-only text node that follows such a character adds no run.
            if (collapsed.Length == 0)
            {
                return;
            }

            AddRun(collapsed, state);
        }

        private void AddLiteralText(string text, ExcelHtmlConverter.FormattingState state)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            AddRun(text, state);
        }

        private void AddLineBreak()
        {
            AppendText("\n");
        }

        private void StartLine(ExcelHtmlConverter.FormattingState state)
        {
            // Adds a newline only when something has been written and the output doesn't already
            // end in one. Consecutive block boundaries therefore give one break, and a leading
            // block adds none.
            if (_lastChar != '\n' && _lastChar != 0)
            {
                AppendText("\n");
            }
        }

        private void AppendText(string text)
        {
            // With no run there is nothing to append to, so leading line breaks and tabs are
            // dropped and _lastChar stays unchanged.
            if (_result.Runs.Count == 0)
            {
                return;
            }

            // A break or tab takes the formatting of the run before it. The text must not be
            // empty, because its last character is read.
            _result.Runs[_result.Runs.Count - 1].Text += text;
            _lastChar = text[text.Length - 1];
        }

        private void AddRun(string text, ExcelHtmlConverter.FormattingState state)
        {
            // The run copies the state's values at this moment, so later changes to the state
            // don't affect it.
            _result.Runs.Add(new ExcelHtmlRun
            {
                Text = text,
                Bold = state.Bold,
                Italic = state.Italic,
                Underline = state.Underline,
                Strikethrough = state.Strikethrough,
                FontColor = state.FontColor,
                FontSize = state.FontSize,
                FontName = state.FontName,
                VerticalAlignment = state.VerticalAlignment
            });
            // Callers pass only non-empty text, since this reads the last character.
            _lastChar = text[text.Length - 1];
        }

        private void TrimFinalLineBreaks()
        {
            var runs = _result.Runs;
            // Trailing newlines are stripped from the end. A run holding only newlines is removed
            // and the run before it is checked next, so runs "a\n" and "\n" end as a single run
            // "a". Trailing tabs and spaces are kept.
            while (runs.Count > 0)
            {
                ExcelHtmlRun last = runs[runs.Count - 1];
                last.Text = last.Text.TrimEnd('\n');
                if (last.Text.Length != 0)
                {
                    break;
                }
                runs.RemoveAt(runs.Count - 1);
            }
        }

        /// <summary>
        /// The formatting state of the running HTML tree.
        /// </summary>
        private sealed class FormattingState
        {
            private bool _bold;
            private bool _italic;
            private bool _underline;
            private bool _strikethrough;
            private XLColor _fontColor;
            private double? _fontSize;
            private string _fontName;
            private XLFontVerticalTextAlignmentValues _verticalAlignment;

            public bool Bold => _bold;
            public bool Italic => _italic;
            public bool Underline => _underline;
            public bool Strikethrough => _strikethrough;
            public XLColor FontColor => _fontColor;
            public double? FontSize => _fontSize;
            public string FontName => _fontName;
            public XLFontVerticalTextAlignmentValues VerticalAlignment => _verticalAlignment;

            public void SetBold(bool bold)
            {
                _bold = bold;
            }

            public void SetItalic(bool italic)
            {
                _italic = italic;
            }

            public void SetUnderline(bool underline)
            {
                _underline = underline;
            }

            public void SetStrikethrough(bool strikethrough)
            {
                _strikethrough = strikethrough;
            }

            public void SetFontColor(XLColor fontColor)
            {
                _fontColor = fontColor;
            }

            public void SetFontSize(double? fontSize)
            {
                _fontSize = fontSize;
            }

            public void SetFontName(string fontName)
            {
                _fontName = fontName;
            }

            public void SetVerticalAlignment(XLFontVerticalTextAlignmentValues verticalAlignment)
            {
                _verticalAlignment = verticalAlignment;
            }

            /// <summary>
            /// A shallow copy: the fields are values, strings and a shared XLColor reference, and
            /// the setters only replace fields. Changing a clone therefore never changes the state
            /// it came from.
            /// </summary>
            public FormattingState Clone()
            {
                return (FormattingState)MemberwiseClone();
            }
        }
    }
}
