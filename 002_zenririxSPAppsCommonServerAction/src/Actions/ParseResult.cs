namespace zenririx.SPApps.Common.ServerActions.Actions
{
    using System.Collections.Generic;

    public class ParseResult
    {
        private List<string> cwq;
        private bool cwr;
        private string cws;
        private List<string> cwt;
        private List<string> cwu;

        /// <summary>
        /// Starts valid with empty lists and message, so callers add entries and only flip IsValid
        /// on failure.
        /// </summary>
        public ParseResult()
        {
            this.MemberIdsOrEmails = new List<string>();
            this.Emails = new List<string>();
            this.Values = new List<string>();
            this.IsValid = true;
            this.ErrorMessage = string.Empty;
        }

        public List<string> Values
        {
            get => 
                this.cwq;
            set => 
                this.cwq = value;
        }

        public bool IsValid
        {
            get => 
                this.cwr;
            set => 
                this.cwr = value;
        }

        public string ErrorMessage
        {
            get => 
                this.cws;
            set => 
                this.cws = value;
        }

        public List<string> Emails
        {
            get => 
                this.cwt;
            set => 
                this.cwt = value;
        }

        /// <summary>
        /// Held apart from Emails, so one entry may be an id or an email.
        /// </summary>
        public List<string> MemberIdsOrEmails
        {
            get => 
                this.cwu;
            set => 
                this.cwu = value;
        }
    }
}
