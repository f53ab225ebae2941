using System;

namespace HtmlToOpenXml
{
    /// <summary>
    /// The value of this property goes down the tree unless it is explicitly overridden.
    /// </summary>
    [Flags]
    internal enum TextDecoration
    {
        /// <summary>
        /// None is 0 and the other flags are separate bits, so Underline | LineThrough combine.
        /// </summary>
        None,

        Underline = 0x2,

        LineThrough = 0x4
    }
}
