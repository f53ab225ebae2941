// Stand-in for HtmlRenderer.WinForms' TheArtOfDev.HtmlRenderer.WinForms.HtmlRender (not served by NuGet here):
// only Measure(Graphics, html) and RenderToImageGdiPlus(html), which 002's InsertRichTextToPdfAction calls.
// It lays out simple HTML itself: block elements (p, div, br, h1-h6, li, tr) start a new line, b/strong
// and i/em set bold and italic, h1-h6 are larger, entities are decoded; other tags are dropped. No CSS,
// no wrapping (lines are as wide as their text), text is black on a transparent background.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Net;
using System.Text.RegularExpressions;

namespace TheArtOfDev.HtmlRenderer.WinForms
{
    public static class HtmlRender
    {
        const float BaseSize = 12f;
        static readonly Regex Token = new Regex(@"<(?<close>/)?(?<tag>[a-zA-Z][a-zA-Z0-9]*)[^>]*?(?<self>/)?>|(?<text>[^<]+)", RegexOptions.Compiled);
        static readonly HashSet<string> Blocks = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "p", "div", "br", "h1", "h2", "h3", "h4", "h5", "h6", "li", "tr", "ul", "ol", "table" };

        sealed class Run { public string Text; public FontStyle Style; public float Size; }

        /// <summary>The size the html takes when rendered.</summary>
        public static SizeF Measure(Graphics g, string html, float maxWidth = 0)
        {
            var size = SizeF.Empty;
            foreach (var line in Layout(html))
            {
                var l = MeasureLine(g, line);
                size = new SizeF(Math.Max(size.Width, l.Width), size.Height + l.Height);
            }
            return size;
        }

        /// <summary>The html drawn on a new bitmap of its measured size.</summary>
        public static Image RenderToImageGdiPlus(string html, int maxWidth = 0, int maxHeight = 0, TextRenderingHint textRenderingHint = TextRenderingHint.AntiAlias)
        {
            var lines = Layout(html);
            SizeF size;
            using (var probe = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(probe))
                size = Measure(g, html);
            int width = Math.Max(1, (int)Math.Ceiling(size.Width)), height = Math.Max(1, (int)Math.Ceiling(size.Height));
            // Here maxWidth and maxHeight only crop the finished bitmap, cutting off text beyond
            // them, whereas HtmlRenderer lays the html out within maxWidth.
            if (maxWidth > 0) width = Math.Min(width, maxWidth);
            if (maxHeight > 0) height = Math.Min(height, maxHeight);
            var image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(image))
            {
                g.TextRenderingHint = textRenderingHint;
                float y = 0;
                foreach (var line in lines)
                {
                    float x = 0, lineHeight = MeasureLine(g, line).Height;
                    foreach (var run in line)
                        using (var font = new Font(FontFamily.GenericSansSerif, run.Size, run.Style, GraphicsUnit.Pixel))
                        {
                            g.DrawString(run.Text, font, Brushes.Black, x, y, StringFormat.GenericTypographic);
                            x += g.MeasureString(run.Text, font, PointF.Empty, StringFormat.GenericTypographic).Width;
                        }
                    y += lineHeight;
                }
            }
            return image;
        }

        static SizeF MeasureLine(Graphics g, List<Run> line)
        {
            float width = 0, height = 0;
            foreach (var run in line)
                using (var font = new Font(FontFamily.GenericSansSerif, run.Size, run.Style, GraphicsUnit.Pixel))
                {
                    var s = g.MeasureString(run.Text, font, PointF.Empty, StringFormat.GenericTypographic);
                    width += s.Width;
                    height = Math.Max(height, font.GetHeight(g));
                }
            return new SizeF(width, height);
        }

        static List<List<Run>> Layout(string html)
        {
            var lines = new List<List<Run>> { new List<Run>() };
            int bold = 0, italic = 0, heading = 0;
            foreach (Match m in Token.Matches(html ?? string.Empty))
            {
                if (m.Groups["text"].Success)
                {
                    var text = WebUtility.HtmlDecode(Regex.Replace(m.Groups["text"].Value, @"\s+", " "));
                    if (lines[lines.Count - 1].Count == 0) text = text.TrimStart();
                    if (text.Length == 0) continue;
                    var style = (bold > 0 || heading > 0 ? FontStyle.Bold : FontStyle.Regular) | (italic > 0 ? FontStyle.Italic : FontStyle.Regular);
                    lines[lines.Count - 1].Add(new Run { Text = text, Style = style, Size = heading > 0 ? BaseSize * (1 + 1f / heading) : BaseSize });
                    continue;
                }
                var tag = m.Groups["tag"].Value.ToLowerInvariant();
                int step = m.Groups["close"].Success ? -1 : m.Groups["self"].Success ? 0 : 1;
                if (tag == "b" || tag == "strong") bold = Math.Max(0, bold + step);
                else if (tag == "i" || tag == "em") italic = Math.Max(0, italic + step);
                else if (tag.Length == 2 && tag[0] == 'h' && char.IsDigit(tag[1])) heading = step > 0 ? tag[1] - '0' : 0;
                if (Blocks.Contains(tag) && (lines[lines.Count - 1].Count > 0 || tag == "br"))
                    lines.Add(new List<Run>());
            }
            lines.RemoveAll(l => l.Count == 0);
            return lines;
        }
    }
}
