/*
 * Sends email through SMTP settings read from the application configuration, falling back through
 * three cases in order. SendAsync(IdentityMessage) turns an ASP.NET Identity message into an HTML
 * MailMessage and passes it to SendEmail. SendEmail uses an explicit client with a fixed sender
 * when all six SMTP appSettings keys are present. Failing that, it uses a default SmtpClient when
 * the system.net mailSettings section is usable; otherwise it only records a telemetry event. The
 * public static helpers validate addresses, read the sender setting and build a client for
 * callers. Settings are read from ConfigurationManager on each call, not cached.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Mail;
using System.Net.Configuration;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.AspNet.Identity;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

namespace zenririx.SPApps.Common.ServerUtilities.Mail;

/// <summary>
/// Implements the ASP.NET Identity message service contract, so Identity code can hand it
/// IdentityMessage objects to send.
/// </summary>
public class EmailService : IIdentityMessageService
{
    public const string SendMailSmtpEmailFromKey = "SendMailAction:Smtp:EmailFrom";

    public EmailService() { }

    public async Task SendAsync(IdentityMessage message)
    {
        MailMessage mailMessage = new MailMessage();
        foreach (string to in message.Destination.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            mailMessage.To.Add(new MailAddress(to));
        }
        mailMessage.Subject = message.Subject;
        mailMessage.Body = message.Body;
        // Every body is sent as HTML, whatever its content.
        mailMessage.IsBodyHtml = true;
        await SendAsync(mailMessage);
    }

    public async Task SendAsync(MailMessage message)
    {
        await SendEmail(message);
    }

    private async Task SendEmail(MailMessage message)
    {
        // Null unless all six keys checked by IsFullSmtpServerConfigExists are non-empty.
        SmtpConfiguration config = GetSmtpConfiguration();
        if (config != null)
        {
            // On this path any From set by the caller is replaced; the other two paths keep it.
            message.From = new MailAddress(config.SmtpFromAddress, config.SmtpFromDisplayName);

            using SmtpClient smtp = new SmtpClient(config.SmtpServerHost, config.SmtpServerPort);

            // GetSmtpConfiguration never assigns SmtpEnableSSL, so this takes the constructor
            // default of true.
            smtp.EnableSsl = config.SmtpEnableSSL;
            smtp.Credentials = new NetworkCredential(config.SmtpServerUserName, config.SmtpServerPassword);

            await smtp.SendMailAsync(message);
        }
        else if (IsSmtpServerConfigExists())
        {
            using SmtpClient smtp = new SmtpClient();

            // The parameterless client takes its host, port and credentials from the mailSettings
            // section.
            await smtp.SendMailAsync(message);
        }
        else
        {
            // With no usable SMTP settings, no mail is sent at all; only a telemetry event is
            // recorded.
            TrackEmailSent(message);
        }
    }

    /// <summary>
    /// FormatException, and the ArgumentException that null or empty input throws, map to false.
    /// </summary>
    public static bool IsEmailValid(string email)
    {
        try
        {
            new MailAddress(email);
            return true;
        }
        catch (FormatException)
        {
            // If MailAddress constructor throws a FormatException, address is invalid
            return false;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null when the key is missing or whitespace, and throws ConfigurationErrorsException
    /// when it is malformed, so callers can tell "not configured" from "badly configured".
    /// </summary>
    public static MailAddress GetSendMailSmtpSender()
    {
        string sendMailSmtpSenderString = System.Configuration.ConfigurationManager.AppSettings[SendMailSmtpEmailFromKey];
        if (string.IsNullOrWhiteSpace(sendMailSmtpSenderString))
        {
            return null;
        }

        try
        {
            return new MailAddress(sendMailSmtpSenderString.Trim());
        }
        catch (FormatException ex)
        {
            throw new System.Configuration.ConfigurationErrorsException($"Invalid .config value for '{SendMailSmtpEmailFromKey}': {ex.Message}", ex);
        }
    }

    /// <summary>
    /// True if .Config file has Smtp settings of property SendMailAction => Smtp => EmailFrom
    /// </summary>
    public static bool IsSendMailSmtpEnabled()
    {
        return GetSendMailSmtpSender() != null;
    }

    /// <summary>
    /// Needs only the four simple keys and forces SSL on, unlike SendEmail; returns null when
    /// neither source is configured, so callers must check the result and dispose the client.
    /// </summary>
    public static SmtpClient CreateSmtpClient()
    {
        if (IsSimpleSmtpServerConfigExists())
        {
            SmtpClient smtpClient = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpServerHost"],
                                                   GetSmtpServerPort())
            {
                EnableSsl = true,
                Credentials = new NetworkCredential(System.Configuration.ConfigurationManager.AppSettings["SmtpServerUserName"],
                                                    System.Configuration.ConfigurationManager.AppSettings["SmtpServerPassword"])
            };
            return smtpClient;
        }
        if (IsSmtpServerConfigExists())
        {
            return new SmtpClient();
        }
        return null;
    }

    private static bool IsSimpleSmtpServerConfigExists()
    {
        // IsNullOrEmpty treats a whitespace-only value as present.
        return !(string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["SmtpServerHost"])) &&
                !(string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["SmtpServerPort"])) &&
                !(string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["SmtpServerUserName"])) &&
                !(string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["SmtpServerPassword"]));

    }

    private static bool IsFullSmtpServerConfigExists()
    {
        return IsSimpleSmtpServerConfigExists() &&
                !(string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["SmtpFromAddress"])) &&
                !(string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["SmtpFromDisplayName"]));

    }

    private static int GetSmtpServerPort()
    {
        int port;
        // "587" gives 587; a non-numeric value such as "abc" throws.
        if (!int.TryParse(System.Configuration.ConfigurationManager.AppSettings["SmtpServerPort"], out port))
        {
            throw new System.Exception("Invalid smtp port in web.config appSettings.");
        }
        return port;
    }

    private static bool IsSmtpServerConfigExists()
    {
        SmtpSection section;
        try
        {
            // A malformed section makes this lookup throw, which is turned into false below.
            section = System.Configuration.ConfigurationManager.GetSection("system.net/mailSettings/smtp") as SmtpSection;
        }
        catch (ConfigurationErrorsException)
        {
            return false;
        }
        if (section == null)
        {
            return false;
        }
        switch (section.DeliveryMethod)
        {
            case SmtpDeliveryMethod.SpecifiedPickupDirectory:
                // Pickup-directory delivery is usable only when a directory location is given.
                return section.SpecifiedPickupDirectory != null && !string.IsNullOrEmpty(section.SpecifiedPickupDirectory.PickupDirectoryLocation);
            case SmtpDeliveryMethod.PickupDirectoryFromIis:
                return true;
            default:
                // Network delivery, the default, needs a host name.
                return section.Network != null && !string.IsNullOrEmpty(section.Network.Host);
        }
    }

    private static void TrackEmailSent(MailMessage message)
    {
        // Logs the subject and a recipient count across To, CC and Bcc but no addresses; 2 To, 1
        // CC and 0 Bcc give "3".
        TelemetryLogger.TrackEvent("EmailSent", new Dictionary<string, string>() {
            { "Subject", message.Subject },
            { "RecipientsTotal", (message.To.Count + message.CC.Count + message.Bcc.Count).ToString() }
        }, null);
    }

    private static SmtpConfiguration GetSmtpConfiguration()
    {
        if (!IsFullSmtpServerConfigExists())
        {
            return null;
        }
        return new SmtpConfiguration
        {
            SmtpServerHost = System.Configuration.ConfigurationManager.AppSettings["SmtpServerHost"],
            SmtpServerPort = GetSmtpServerPort(),
            SmtpServerUserName = System.Configuration.ConfigurationManager.AppSettings["SmtpServerUserName"],
            SmtpServerPassword = System.Configuration.ConfigurationManager.AppSettings["SmtpServerPassword"],
            SmtpFromAddress = System.Configuration.ConfigurationManager.AppSettings["SmtpFromAddress"],
            SmtpFromDisplayName = System.Configuration.ConfigurationManager.AppSettings["SmtpFromDisplayName"]
        };
    }
}
