namespace zenririx.SPApps.Common.CamlQuery.Common
{
    /// <summary>
    /// Holds a group value and whether that group is shown expanded.
    /// </summary>
    public class GroupInfo
    {
        #region Property Expanded

        public bool Expanded { get; set; }

        #endregion
        #region Property Group

        public object Group { get; set; }

        #endregion
    }
}
