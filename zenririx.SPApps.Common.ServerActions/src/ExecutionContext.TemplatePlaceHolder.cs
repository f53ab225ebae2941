namespace zenririx.SPApps.Common.ServerActions
{
    // Written from its caller (Managers/FileResolver): a file path that starts with this placeholder names a
    // file of the document templates library and is passed on as it is, not joined to the web's URL.
    // Its text is not shown by the first commit; the braces follow SpConstants' placeholders ({AssociatedOwnerGroup}).
    public partial class ExecutionContext
    {
        public const string DocumentTemplatesLibraryPathPlaceHolder = "{DocumentTemplatesLibraryPath}";
    }
}
