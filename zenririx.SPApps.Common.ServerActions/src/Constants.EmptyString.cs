namespace zenririx.SPApps.Common.ServerActions
{
    public static partial class Constants
    {
        /// <summary>The empty string (the generate-archive action loads its target list with an empty URL type).</summary>
        public const string STR_EMPTY = "";
    }
}
