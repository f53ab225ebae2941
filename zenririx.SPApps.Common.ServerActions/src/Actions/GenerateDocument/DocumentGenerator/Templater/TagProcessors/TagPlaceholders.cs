namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors
{
    // Written from the tag processors that use them. "=" makes the tag's text a power expression of 019's
    // Expression ({{=...}}, a condition such as {{if {{Score}} > 3}} becomes {{={{Score}} > 3}}); it is also what
    // separates a named parameter from its value (url=..., Url=...). "=!" is a negated power expression: an if
    // condition written so ({{if =!{{Done}}}}) is kept as it is.
    public static class TagPlaceholders
    {
        public const string IfTagPlaceholderValue = "=";
        public const string NotTagPlaceholderValue = "=!";
        /// <summary>Key of the entry of an open block that holds the block's unique tag name.</summary>
        public const string NestingTagName = "__NestingTagName";
    }

    public static class ForTemplatePlaceholders
    {
        /// <summary>Key of the entry of an open if block that holds its condition.</summary>
        public const string IfConditionPlaceHolder = "__IfCondition";
        /// <summary>Key of the entry of an open loop block that holds its configuration text.</summary>
        public const string TagConfiguration = "__TagConfiguration";
    }

    /// <summary>
    /// Parameter names of the image and link tags: the keys the image and link placeholder providers read.
    /// </summary>
    public static class Parameters
    {
        public const string SrcParamName = "url";
        public const string WidthParamName = "width";
        public const string HeightParamName = "height";
        public const string MinWidthParamName = "minwidth";
        public const string MaxWidthParamName = "maxwidth";
        public const string MinHeightParamName = "minheight";
        public const string MaxHeightParamName = "maxheight";
        public const string HrefParamName = "Url";
        public const string ClassParamName = "Text";
    }

    /// <summary>
    /// What the values manager reads of a parsed tag: its unique name (Scope), the expression it is evaluated
    /// with (FullTag) and the original text for error messages (CurrentInnerTag).
    /// </summary>
    public partial class ScopeData
    {
        public string Scope => this.Key;

        public string FullTag => this.Value?.ToString();

        public string CurrentInnerTag => this.Value?.ToString();
    }
}
