using System;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.FieldInfoRetrievers;

namespace zenririx.CSOM.SPUsers
{
    /// <summary>
    /// Helper functions for SharePoint users
    /// </summary>
    public partial class SPUserHelper
    {


        public SPUserHelper()
        {
        }

        /// <summary>
        /// Finds the SP user by mail.
        /// This supports falling back to the login name having a special format.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="email">The email.</param>
        /// <returns></returns>
        public static User FindUserByEmail(ClientContext context, string email)
        {
            // The identifier lookup is tried first; the login-name fallbacks are tried only for a
            // valid e-mail.
            var user = findUserByIdentifier(context, email);
            if (user == null && isEmail(email))
            {
                // some setups have this wired up different so we fallback
                user = findUserByLoginName(context, email);
                // additional fallback
                if (user == null)
                    user = findUserByLoginName(context, email.Replace('@', '_'));

            }
            return user;
        }

        private static bool isEmail(string input)
        {
            return zenririx.SPApps.Common.ServerUtilities.Mail.EmailService.IsEmailValid(input);

        }
    }
}
