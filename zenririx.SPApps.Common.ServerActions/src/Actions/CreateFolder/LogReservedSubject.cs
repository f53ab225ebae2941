namespace zenririx.SPApps.Common.ServerAPI.Logging
{
    /// <summary>
    /// Subjects of history warnings the actions write (the name is the subject).
    /// </summary>
    public enum LogReservedSubject
    {
        CONTENT_TYPE
    }
}
