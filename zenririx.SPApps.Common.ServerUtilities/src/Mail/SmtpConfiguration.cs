/*
 * Holds the SMTP host, port, credentials, sender address, display name and SSL flag that
 * EmailService.GetSmtpConfiguration fills from appSettings and SendEmail reads to configure its
 * client.
 */
namespace zenririx.SPApps.Common.ServerUtilities.Mail;

public class SmtpConfiguration
{
    private string _SmtpServerHost;
    private int _SmtpServerPort;
    private string _SmtpServerUserName;
    private string _SmtpServerPassword;
    private string _SmtpFromAddress;
    private string _SmtpFromDisplayName;
    private bool _SmtpEnableSSL;

    public SmtpConfiguration()
    {
        // SSL is on by default, and EmailService never changes it, so every client built from this
        // object uses SSL; the port stays 0 until set.
        SmtpEnableSSL = true;
    }

    public string SmtpServerHost
    {
        get { return _SmtpServerHost; }
        set { _SmtpServerHost = value; }
    }

    public int SmtpServerPort
    {
        get { return _SmtpServerPort; }
        set { _SmtpServerPort = value; }
    }

    public string SmtpServerUserName
    {
        get { return _SmtpServerUserName; }
        set { _SmtpServerUserName = value; }
    }

    public string SmtpServerPassword
    {
        get { return _SmtpServerPassword; }
        set { _SmtpServerPassword = value; }
    }

    public string SmtpFromAddress
    {
        get { return _SmtpFromAddress; }
        set { _SmtpFromAddress = value; }
    }

    public string SmtpFromDisplayName
    {
        get { return _SmtpFromDisplayName; }
        set { _SmtpFromDisplayName = value; }
    }

    public bool SmtpEnableSSL
    {
        get { return _SmtpEnableSSL; }
        set { _SmtpEnableSSL = value; }
    }
}
