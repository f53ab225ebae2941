/*
 * Turns evaluated expression results into Microsoft Graph mail parts: recipient lists and file
 * attachments. ParseRecipients accepts a string, an enumerable of supported values, or a
 * RawUserData, and flattens nested values recursively. It records validity and the first error in
 * a ParseRecipientsResult instead of throwing. LoadAttachments resolves file references through
 * FileResolver, reads each file fully into memory and enforces a cumulative size limit. It pairs
 * each Graph FileAttachment with the file's server-relative URL in an SPFileAttachment.
 * ConvertRecipientsToString renders recipients back into a display string.
 */
using Microsoft.Graph;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers.FieldValues;
using zenririx.PartnerPortal.Connectors.Dataverse;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerUtilities.Email;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;

namespace zenririx.SPApps.Common.ServerActions.Actions.SendMailV2
{
    public partial class MailMessageBuilder
    {
        public MailMessageBuilder()
        {

        }
        /// <summary>
        /// A null value yields an empty, valid result. The string test must come before the
        /// IEnumerable test, because a string is also enumerable and would otherwise be walked
        /// character by character. Each element of an enumerable is parsed by a recursive call, and
        /// valid elements add their recipients. An invalid element marks the whole result invalid
        /// while parsing continues, and only the first error message is kept. A RawUserData without
        /// an email is skipped and leaves the result valid.
        /// </summary>
        public static ParseRecipientsResult ParseRecipients(object val)
        {
            ParseRecipientsResult result = new ParseRecipientsResult()
            {
                Recipients = new List<Microsoft.Graph.Recipient>(),
                IsValid = true,
                ErrorMessage = string.Empty
            };

            if (val != null)
            {
                if (val is string)
                {
                    // The string overload builds its own result, which replaces the one created
                    // above.
                    result = ParseRecipients((string)val);
                }
                else if (val is IEnumerable)
                {
                    IEnumerator enumerator = ((IEnumerable)val).GetEnumerator();

                    while (enumerator.MoveNext())
                    {
                        ParseRecipientsResult parsedRecipientsResult = ParseRecipients(enumerator.Current);

                        if (parsedRecipientsResult.IsValid)
                        {
                            result.Recipients.AddRange(parsedRecipientsResult.Recipients);
                        }
                        else
                        {
                            result.IsValid = false;

                            if (string.IsNullOrEmpty(result.ErrorMessage))
                            {
                                result.ErrorMessage = parsedRecipientsResult.ErrorMessage;
                            }
                        }
                    }
                }
                else if (val is RawUserData)
                {
                    RawUserData rawUserData = (RawUserData)val;

                    if (!string.IsNullOrEmpty(rawUserData.Email))
                    {
                        result.Recipients.Add(new Recipient()
                        {
                            EmailAddress = new EmailAddress()
                            {
                                Name = rawUserData.DisplayName,
                                Address = rawUserData.Email
                            }
                        });
                    }
                }
                else
                {
                    // Any other type is rejected and marks the result invalid.
                    result.IsValid = false;
                    result.ErrorMessage = "Invalid recipients field.";
                }
            }

            return result;
        }

        private static ParseRecipientsResult ParseRecipients(string val)
        {
            ParseRecipientsResult result = new ParseRecipientsResult()
            {
                Recipients = new List<Microsoft.Graph.Recipient>(),
                IsValid = true,
                ErrorMessage = string.Empty
            };

            foreach (string recipient in val.Split(new char[] { ',', ';' }).Select(recipient => recipient.Trim()).Where(recipient => !string.IsNullOrEmpty(recipient)))
            {
                try
                {
                    string emailAddress = EmailUtility.GetEmailAddressByLoginName(recipient);
                    MailAddress mailAddress = new MailAddress(emailAddress);

                    result.Recipients.Add(new Recipient()
                    {
                        EmailAddress = new EmailAddress()
                        {
                            Name = mailAddress.DisplayName,
                            Address = mailAddress.Address
                        }
                    });
                }
                catch (Exception ex)
                {
                    result.IsValid = false;

                    if (string.IsNullOrEmpty(result.ErrorMessage))
                    {
                        result.ErrorMessage = $"Message error: {recipient} - {ex.Message}";
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list for a null result. Each resolved file must have a stream, and that
        /// stream is cast to MemoryStream, so any other stream type throws. The size check is
        /// cumulative and runs after each file is read. With the default 3,145,728 bytes, a first
        /// file of 2,000,000 bytes passes, and a second of 1,200,000 bytes brings the total to
        /// 3,200,000 and throws.
        /// </summary>
        public static List<SPFileAttachment> LoadAttachments(object expresisonResult, ExecutionContext executionContext, long maxAttachmentsSize = 3145728)
        {
            if (expresisonResult == null)
            {
                return new List<SPFileAttachment>();
            }

            FileResolver fileResolver = new FileResolver(executionContext);
            List<string> filesPath = fileResolver.PrepareValue(expresisonResult);
            List<SPFileAttachment> spFileAttachments = new List<SPFileAttachment>();

            long attachmentsSize = 0;
            byte[] fileContent;

            foreach (string filePath in filesPath)
            {
                // The bytes are copied out with ToArray before the resolved file is disposed at
                // the end of each pass.
                using (var resolvedFile = fileResolver.ResolveFile(filePath))
                {
                    if (resolvedFile == null || resolvedFile.Stream == null)
                    {
                        throw new Exception($"File {filePath} doesn't exist!");
                    }

                    fileContent = ((System.IO.MemoryStream)resolvedFile.Stream).ToArray();

                    attachmentsSize += fileContent.Length;

                    if (attachmentsSize > maxAttachmentsSize /* 3 MB */)
                    {
                        throw new Exception("Maximum attachment size allowed is 3,5 MB");
                    }

                    spFileAttachments.Add(new SPFileAttachment()
                    {
                        ServerRelativeUrl = resolvedFile.ServerRelativeUrl,
                        Attachment = new Microsoft.Graph.FileAttachment
                        {
                            Name = resolvedFile.FileName,
                            ContentBytes = fileContent,
                        }
                    });
                }
            }

            return spFileAttachments;
        }

        /// <summary>
        /// Formats each recipient as "Name &lt;address&gt;" and joins them with ", ". A null input
        /// gives an empty string.
        /// </summary>
        public static string ConvertRecipientsToString(IEnumerable<Recipient> recipients)
        {
            string strRecipients = string.Empty;

            if (recipients != null)
            {
                strRecipients = string.Join(", ", recipients.Select(recipient => $"{recipient.EmailAddress.Name} <{recipient.EmailAddress.Address}>"));
            }

            return strRecipients;
        }
    }

    /// <summary>
    /// Outcome of recipient parsing: the collected recipients, whether every part parsed, and the
    /// first error met.
    /// </summary>
    public class ParseRecipientsResult
    {
        public ParseRecipientsResult()
        {
            Recipients = new List<Recipient>();
            IsValid = true;
            ErrorMessage = string.Empty;
        }

        public List<Recipient> Recipients { get; set; }

        public bool IsValid { get; set; }

        public string ErrorMessage { get; set; }
    }

    public partial class SPFileAttachment
    {
        public SPFileAttachment()
        {

        }

        /// <summary>
        /// The Graph attachment sent with the message. ServerRelativeUrl records which SharePoint
        /// file it was read from.
        /// </summary>
        public Microsoft.Graph.FileAttachment Attachment { get; set; }

        public string ServerRelativeUrl { get; set; }
    }
}
