/*
 * Three conflict outcomes for saving a file, with underlying values 0, 1 and 2. Every other name
 * is an alias of Fail, Replace or Rename.
 */
namespace zenririx.CSOM.DataProviders
{
    public enum ESaveFileConflictResolveType
    {
        Fail,
        Replace,
        Rename,
        EnsureUnique = Rename,
        ShouldOverride = Replace,
        FAIL = Fail,
        Overwrite = Replace,
    }
}
