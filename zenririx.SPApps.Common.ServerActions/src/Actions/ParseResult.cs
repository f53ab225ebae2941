/*
 * Carries the outcome of a parse: parsed values, emails, member IDs or emails, a validity flag and
 * an error message. The constructor makes it valid with empty lists and an empty message, so
 * callers can add to the lists directly.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions
{
    using System.Collections.Generic;

    public class ParseResult
    {
        private List<string> values;
        private bool isValid;
        private string errorMessage;
        private List<string> emails;
        private List<string> memberIdsOrEmails;

        /// <summary>
        /// Starts valid with empty, non-null lists. A failed parse must set IsValid to false
        /// itself, because nothing here changes it.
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
                this.values;
            set => 
                this.values = value;
        }

        public bool IsValid
        {
            get => 
                this.isValid;
            set => 
                this.isValid = value;
        }

        public string ErrorMessage
        {
            get => 
                this.errorMessage;
            set => 
                this.errorMessage = value;
        }

        public List<string> Emails
        {
            get => 
                this.emails;
            set => 
                this.emails = value;
        }

        public List<string> MemberIdsOrEmails
        {
            get => 
                this.memberIdsOrEmails;
            set => 
                this.memberIdsOrEmails = value;
        }
    }
}
