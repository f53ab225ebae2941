/*
 * Lists the template tags, each tied through StringValue to its tag text, such as "end if" or "end
 * loop".
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater
{
    public enum SupportedTags
    {
        [StringValue("if")]
        If,
        [StringValue("end if")]
        EndIf,
        [StringValue("image")]
        Image,
        [StringValue("link")]
        Link,
        [StringValue("html")]
        Html,
        [StringValue("value")]
        Value,
        [StringValue("expression")]
        Expression,
        [StringValue("loop")]
        Loop,
        [StringValue("end loop")]
        EndLoop,
        [StringValue("message")]
        Message,
        /// <summary>
        /// The text differs from the member names here: Html_Content maps to "content" and
        /// Html_Inline to "inline".
        /// </summary>
        [StringValue("content")]
        Html_Content,
        [StringValue("inline")]
        Html_Inline,
        /// <summary>
        /// This tag's text is taken from Constants.HTML_MARKERS_PREFIX rather than a literal, so it
        /// follows that constant.
        /// </summary>
        [StringValue(Constants.HTML_MARKERS_PREFIX)]
        Additional,
    }
}
