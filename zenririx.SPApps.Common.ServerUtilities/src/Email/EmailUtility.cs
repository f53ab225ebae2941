namespace zenririx.SPApps.Common.ServerUtilities.Email
{
    /// <summary>
    /// Written from its caller (002's MailMessageBuilder.ParseRecipients): a recipient may be given as a
    /// SharePoint login in claims form ("i:0#.f|membership|anna@contoso.com"); its address is the part after
    /// the last '|'. Anything else (an address, "Name &lt;address&gt;") is returned as it is.
    /// </summary>
    public static class EmailUtility
    {
        public static string GetEmailAddressByLoginName(string loginName)
        {
            if (string.IsNullOrEmpty(loginName) || loginName.IndexOf('|') < 0)
                return loginName;
            return loginName.Substring(loginName.LastIndexOf('|') + 1).Trim();
        }
    }
}
