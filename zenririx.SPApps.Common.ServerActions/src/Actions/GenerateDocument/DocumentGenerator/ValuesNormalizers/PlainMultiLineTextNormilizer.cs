namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.ValuesNormalizers
{
    using System;
    using System.Text.RegularExpressions;
    using CSOM.Normalizers;
    using Microsoft.SharePoint.Client;
    using Newtonsoft.Json;

    /// <summary>
    /// Normilizes the HTML values of multiline text columns to the value stored in the SharePoint list.
    /// The normilizer do it by including all html formatted as well as newlines into align tags.
    /// </summary>
    public class PlainMultiLineTextNormilizer : SPFieldValueConverter<string, string>
    {
        private readonly FieldMultiLineText field;
        public PlainMultiLineTextNormilizer(string value, FieldMultiLineText field) : base(value)
        {
            this.field = field;
        }

        protected FieldMultiLineText Field
        {
            get
            {
                return this.field;
            }
        }

        /// <summary>
        /// The schema is lowercased, so the checks below drop the first letter to stay
        /// case-insensitive. Append-only columns get no field info, which leaves their value
        /// unchanged in Convert.
        /// </summary>
        public override bool PrepareData(ClientContext context)
        {
            string fieldSchemaXml = this.Field.SchemaXml.ToLower();
            if (fieldSchemaXml.Contains(@"rally=""true""") == false)
            {
                // Plain text is the default when the schema names no rich text setting.
                MultilineTextFieldType multilineTextType = MultilineTextFieldType.PlainText;
                // A rich text setting of true maps to enhanced rich text and false maps to plain
                // text.
                if (fieldSchemaXml.Contains(@"ichtext=""true"""))
                {
                    multilineTextType = MultilineTextFieldType.EnhancedRichText;
                }
                else if (fieldSchemaXml.Contains(@"ichtext=""false"""))
                {
                    multilineTextType = MultilineTextFieldType.PlainText;
                }

                MultilineTextColumnData fieldinfo = new MultilineTextColumnData();
                fieldinfo.MultilineTextFieldType = multilineTextType;
                string serialized = JsonConvert.SerializeObject(fieldinfo);
                base.SetJsonFieldInfo(serialized);
            }

            return false;
        }

        public override string Convert()
        {
            // In case the markdown is null it is pointless to put it into an explicit start/end tag.
            // Also, in cases where the new-lines are not turned into alignment tags, that makes matters easier.
            if (!string.IsNullOrEmpty(FieldInfoJSON) && !string.IsNullOrEmpty(Value))
            {
                Value = ReplaceHTML(Value);
            }

            return Value;
        }

        protected string ReplaceHTML(string value)
        {
            var parsed = JsonConvert.DeserializeObject<MultilineTextColumnData>(base.FieldInfoJSON);
            var format = parsed.MultilineTextFieldType;
            switch (format)
            {
                case MultilineTextFieldType.EnhancedRichText:
                    value = WrapInHtmlMarkers(value);
                    break;
                case MultilineTextFieldType.RichText:
                    value = WrapInHtmlMarkers(value);
                    break;
                case MultilineTextFieldType.PlainText:
                default:
                    // Plain text turns each LF into the newline delimiter; a CR before it stays in
                    // the text.
                    value = Regex.Replace(value, @"\n", Delimiters.DelimiterNewLine, RegexOptions.IgnoreCase);
                    break;
            }

            // Span and paragraph tags are stripped for every kind, after wrapping, so the markers
            // stay and the inner text loses these tags.
            value = value.Replace("<span>", string.Empty)
                .Replace("</span>", string.Empty)
                .Replace("<p>", string.Empty)
                .Replace("</p>", string.Empty);

            return value;
        }

        /// <summary>
        /// Removes the markers from the content.
        /// </summary>
        /// <param name="value">The value to modify.</param>
        /// <returns>The stripped content.</returns>
        public static string RemoveMarkersFromContent(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            string start = Delimiters.HtmlMarkerStart;
            string end = Delimiters.HtmlMarkerEnd;
            // The lazy match removes each marker pair with its content separately; the dot does
            // not cross newlines, so a pair spanning lines is left in place.
            Regex htmlMarkers = new Regex(Regex.Escape(start) + @"(.*?)" + Regex.Escape(end), RegexOptions.IgnoreCase);
            var newValue = htmlMarkers.Replace(value, "$1");
            
            return newValue.Trim();
        }

        /// <summary>
        /// Checks to see if the specified value has markers.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns>Whether there are html makers.</returns>
        public static bool HasHtmlMarkers(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            string start = Delimiters.HtmlMarkerStart;
            string end = Delimiters.HtmlMarkerEnd;
            // True if either marker appears alone, so an unbalanced value still counts as marked.
            return value.IndexOf(start, StringComparison.OrdinalIgnoreCase) >= 0
                || value.IndexOf(end, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Marks rich text content so it can later be found by HasHtmlMarkers or removed by
        /// RemoveMarkersFromContent.
        /// </summary>
        protected string WrapInHtmlMarkers(string value)
        {
            return Delimiters.HtmlMarkerStart + value + Delimiters.HtmlMarkerEnd;
        }
    }
}
